-- Demo data for the Oracle stand-in: the users SYSTEM (a DBA) and SCOTT, and SCOTT's small schema.
CREATE ROLE system LOGIN PASSWORD 'manager' IN ROLE dba;
CREATE ROLE scott LOGIN PASSWORD 'tiger';
CREATE SCHEMA scott AUTHORIZATION scott;
SET ROLE scott;

CREATE TABLE scott.dept (
    deptno numeric(2) CONSTRAINT pk_dept PRIMARY KEY,
    dname varchar(14) NOT NULL,
    loc varchar(13)
);
CREATE TABLE scott.emp (
    empno numeric(4) CONSTRAINT pk_emp PRIMARY KEY,
    ename varchar(10),
    sal numeric(7,2),
    deptno numeric(2)
);
CREATE INDEX emp_deptno_ix ON scott.emp (deptno);
CREATE VIEW scott.emp_dept AS
    SELECT e.ename, d.dname FROM scott.emp e JOIN scott.dept d ON d.deptno = e.deptno;
CREATE SEQUENCE scott.emp_seq START WITH 8000;
CREATE FUNCTION scott.dept_count(p_deptno numeric) RETURNS bigint LANGUAGE sql
    AS $$ SELECT count(*) FROM scott.emp WHERE deptno = p_deptno $$;
CREATE PROCEDURE scott.raise_sal(p_empno numeric, p_pct numeric) LANGUAGE sql
    AS $$ UPDATE scott.emp SET sal = sal * (1 + p_pct / 100) WHERE empno = p_empno $$;
CREATE VIEW scott.offices AS
    SELECT deptno, CASE loc WHEN 'ZURICH' THEN 'Zürich' WHEN 'MALMO' THEN 'Malmö' ELSE initcap(loc) END AS city
    FROM scott.dept;
CREATE MATERIALIZED VIEW scott.dept_sal AS
    SELECT deptno, sum(sal) AS total_sal FROM scott.emp GROUP BY deptno;

INSERT INTO scott.dept VALUES (10, 'ACCOUNTING', 'ZURICH'), (20, 'RESEARCH', 'MALMO'), (30, 'SALES', 'CHICAGO');
INSERT INTO scott.emp VALUES (7369, 'SMITH', 800, 20), (7499, 'ALLEN', 1600, 30), (7782, 'CLARK', 2450, 10);
