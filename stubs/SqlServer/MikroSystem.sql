-- Mikro system catalog (MikroDB_V16, MikroDesktop) for the SQL Server stand-in of NormeNo's tests and example: the
-- exchange rates that dbo.fn_KurBul reads. Written for this project; not Mikro's, Microsoft's or Genius's code.
CREATE TABLE DOVIZ_KURLARI (dov_RECno int IDENTITY(1,1) PRIMARY KEY, dov_no tinyint, dov_tarih datetime,
  dov_fiyat1 float, dov_fiyat2 float, dov_fiyat3 float, dov_fiyat4 float)
