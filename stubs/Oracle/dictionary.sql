-- Stand-in for the Oracle data dictionary and DBMS_METADATA, computed from PostgreSQL's own
-- catalog. An owner is a schema; owners and object names are shown in upper case. start loads
-- this into the database that stands in for the Oracle service.

CREATE ROLE dba;

CREATE SCHEMA sys;
GRANT USAGE ON SCHEMA sys TO PUBLIC;

CREATE VIEW sys.dual AS SELECT 'X'::varchar(1) AS dummy;

CREATE FUNCTION sys.sys_context(namespace text, parameter text) RETURNS text
LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN upper(namespace) = 'USERENV' AND upper(parameter) = 'SESSION_USER'
                THEN upper(session_user) END
$$;

-- Every object in a schema outside the dictionary's own and PostgreSQL's.
CREATE VIEW sys.dba_objects AS
SELECT upper(n.nspname) AS owner, upper(o.name) AS object_name, o.object_id, o.object_type
FROM (SELECT relnamespace AS nsp, relname AS name, oid AS object_id,
             CASE relkind WHEN 'r' THEN 'TABLE' WHEN 'v' THEN 'VIEW' WHEN 'm' THEN 'MATERIALIZED VIEW' WHEN 'i' THEN 'INDEX'
                  ELSE 'SEQUENCE' END AS object_type
      FROM pg_class WHERE relkind IN ('r', 'v', 'm', 'i', 'S')
      UNION ALL
      SELECT pronamespace, proname, oid, CASE prokind WHEN 'p' THEN 'PROCEDURE' ELSE 'FUNCTION' END
      FROM pg_proc WHERE prokind IN ('f', 'p')) o
JOIN pg_namespace n ON n.oid = o.nsp
WHERE n.nspname NOT IN ('sys', 'dbms_metadata', 'information_schema') AND n.nspname NOT LIKE 'pg\_%';

-- The objects in the schemas that the user may use; a DBA sees all of them.
CREATE VIEW sys.all_objects AS
SELECT o.* FROM sys.dba_objects o JOIN pg_namespace n ON upper(n.nspname) = o.owner
WHERE has_schema_privilege(n.oid, 'USAGE') OR pg_has_role('dba', 'MEMBER');

CREATE VIEW sys.user_objects AS
SELECT object_name, object_id, object_type FROM sys.dba_objects WHERE owner = upper(session_user);

CREATE VIEW sys.user_users AS SELECT upper(session_user) AS username;

GRANT SELECT ON ALL TABLES IN SCHEMA sys TO PUBLIC;
REVOKE SELECT ON sys.dba_objects FROM PUBLIC;
GRANT SELECT ON sys.dba_objects TO dba;

CREATE SCHEMA dbms_metadata;
GRANT USAGE ON SCHEMA dbms_metadata TO PUBLIC;

-- A transform parameter such as SQLTERMINATOR is kept for the session.
CREATE FUNCTION dbms_metadata.set_transform_param(transform_handle integer, name text, value boolean) RETURNS void
LANGUAGE sql AS $$
    SELECT set_config('dbms_metadata.' || lower(name), value::text, false);
$$;

-- The object that ALL_OBJECTS holds under that type, name and schema, or ORA-31603. The type is
-- DBMS_METADATA's: the catalog's with '_' for ' ', as in MATERIALIZED_VIEW.
CREATE FUNCTION dbms_metadata.object_id(p_type text, p_name text, p_schema text) RETURNS oid
LANGUAGE plpgsql STABLE AS $$
DECLARE
    id oid;
BEGIN
    SELECT object_id INTO id FROM sys.all_objects
    WHERE replace(object_type, ' ', '_') = p_type AND object_name = p_name AND owner = p_schema;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'ORA-31603: object "%" of type % not found in schema "%"', p_name, p_type, p_schema;
    END IF;
    RETURN id;
END
$$;

CREATE FUNCTION dbms_metadata.get_ddl(p_type text, p_name text, p_schema text) RETURNS text
LANGUAGE plpgsql STABLE AS $$
DECLARE
    id oid := dbms_metadata.object_id(p_type, p_name, p_schema);
    qname text;
    ddl text;
BEGIN
    SELECT format('%I.%I', n.nspname, c.relname) INTO qname
    FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE c.oid = id;

    IF p_type = 'TABLE' THEN
        SELECT format(E'CREATE TABLE %s (\n%s\n)', qname, string_agg(line, E',\n' ORDER BY k)) INTO ddl
        FROM (SELECT format('    %I %s%s', attname, format_type(atttypid, atttypmod),
                            CASE WHEN attnotnull THEN ' NOT NULL' END) AS line, attnum AS k
              FROM pg_attribute WHERE attrelid = id AND attnum > 0 AND NOT attisdropped
              UNION ALL
              SELECT format('    CONSTRAINT %I %s', conname, pg_get_constraintdef(oid)), 32767
              FROM pg_constraint WHERE conrelid = id AND contype = 'p') l;
    ELSIF p_type = 'VIEW' THEN
        ddl := format(E'CREATE OR REPLACE VIEW %s AS\n%s', qname, rtrim(pg_get_viewdef(id, true), ';'));
    ELSIF p_type = 'MATERIALIZED_VIEW' THEN
        ddl := format(E'CREATE MATERIALIZED VIEW %s AS\n%s', qname, rtrim(pg_get_viewdef(id, true), ';'));
    ELSIF p_type = 'INDEX' THEN
        ddl := pg_get_indexdef(id);
    ELSIF p_type = 'SEQUENCE' THEN
        SELECT format('CREATE SEQUENCE %s INCREMENT BY %s MINVALUE %s MAXVALUE %s START WITH %s CACHE %s%s',
                      qname, seqincrement, seqmin, seqmax, seqstart, seqcache,
                      CASE WHEN seqcycle THEN ' CYCLE' ELSE ' NO CYCLE' END) INTO ddl
        FROM pg_sequence WHERE seqrelid = id;
    ELSE
        ddl := rtrim(pg_get_functiondef(id), E'\n');
    END IF;

    IF current_setting('dbms_metadata.sqlterminator', true) = 'true' THEN
        ddl := ddl || ';';
    END IF;
    RETURN ddl;
END
$$;

-- A document of its own: a header line, the object's element lines, and a trailer line.
CREATE FUNCTION dbms_metadata.get_xml(p_type text, p_name text, p_schema text) RETURNS text
LANGUAGE plpgsql STABLE AS $$
DECLARE
    id oid := dbms_metadata.object_id(p_type, p_name, p_schema);
    cols text;
BEGIN
    IF p_type = 'TABLE' THEN
        SELECT E'   <COL_LIST>\n'
               || string_agg('    ' || xmlelement(name "COL_LIST_ITEM",
                                           xmlelement(name "NAME", upper(attname)),
                                           xmlelement(name "TYPE_NAME", format_type(atttypid, atttypmod))) || E'\n',
                             '' ORDER BY attnum)
               || E'   </COL_LIST>\n' INTO cols
        FROM pg_attribute WHERE attrelid = id AND attnum > 0 AND NOT attisdropped;
    END IF;
    RETURN E'<?xml version="1.0"?><ROWSET><ROW>\n'
        || '  <' || p_type || E'_T>\n'
        || '   ' || xmlelement(name "SCHEMA_OBJ", xmlelement(name "OWNER_NAME", p_schema), xmlelement(name "NAME", p_name)) || E'\n'
        || coalesce(cols, '')
        || '  </' || p_type || E'_T>\n'
        || ' </ROW></ROWSET>';
END
$$;
