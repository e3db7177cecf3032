-- The database of the service, on PostgreSQL: its tables, and one function for each stored procedure, which
-- the SQL Server stand-in of stubs/ calls by name. The rule that tells the two kinds of procedure apart:
-- a function that RETURNS TABLE gives its rows as one result set; one that RETURNS integer gives its value
-- as the return status (RETURN in SQL Server); any other just runs. A parameter with a DEFAULT may be left out.

CREATE TABLE TBL_CARI_PUAN_HAREKET (
    ID serial PRIMARY KEY, KASANO int, CARIKODU varchar(20), TARIH timestamp, BELGEKODU varchar(20),
    TUTAR float8, PUAN float8, ACIKLAMA varchar(4000));

CREATE FUNCTION SP_CARI_PUAN_HAREKET_GALRAVIA_INSERT(KASANO int, CARIKODU varchar, TARIH timestamp,
    BELGEKODU varchar, TUTAR float8, PUAN float8, ACIKLAMA varchar DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    INSERT INTO TBL_CARI_PUAN_HAREKET (KASANO, CARIKODU, TARIH, BELGEKODU, TUTAR, PUAN, ACIKLAMA)
    VALUES ($1, $2, $3, $4, $5, $6, $7) $$;

CREATE FUNCTION SP_CARI_PUAN_GALRAVIA(CARIKODU varchar) RETURNS integer LANGUAGE sql AS $$
    SELECT COALESCE(SUM(PUAN), 0)::int FROM TBL_CARI_PUAN_HAREKET WHERE CARIKODU = $1 $$;
