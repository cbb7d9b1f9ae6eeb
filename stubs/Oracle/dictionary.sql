-- Stand-in for the Oracle data dictionary, computed from PostgreSQL's own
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
             CASE relkind WHEN 'r' THEN 'TABLE' WHEN 'v' THEN 'VIEW' WHEN 'i' THEN 'INDEX' ELSE 'SEQUENCE' END AS object_type
      FROM pg_class WHERE relkind IN ('r', 'v', 'i', 'S')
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
