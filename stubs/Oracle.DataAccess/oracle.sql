-- Part of the stand-in for Oracle: the Oracle functions that PostgreSQL lacks, in the forms the program's SQL uses.
CREATE OR REPLACE FUNCTION nvl(anyelement, anyelement) RETURNS anyelement AS 'SELECT COALESCE($1, $2)' LANGUAGE sql IMMUTABLE;
-- A date given to TO_DATE is its day, so that a date minus a date is whole days.
CREATE OR REPLACE FUNCTION to_date(timestamp, text) RETURNS date AS 'SELECT $1::date' LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION to_number(text) RETURNS numeric AS 'SELECT $1::numeric' LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION to_char(date, text) RETURNS text AS 'SELECT to_char($1::timestamp, replace($2, ''RRRR'', ''YYYY''))' LANGUAGE sql IMMUTABLE;
