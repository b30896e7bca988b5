-- BraleVioPuan: NormeNo's own customer points database (MusteriPuanEkleCikar writes here).
IF NOT EXISTS (SELECT * FROM sys.objects WHERE type='U' AND name='MUSTERI_PUAN_HAREKETLERI')
CREATE TABLE MUSTERI_PUAN_HAREKETLERI (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    HareketTipi TINYINT NOT NULL,
    Tarih DATETIME NOT NULL,
    DepoNo INT NOT NULL,
    PosNo SMALLINT NOT NULL,
    CariKodu NVARCHAR(25) NOT NULL,
    PlasiyerKodu NVARCHAR(25) NOT NULL,
    Puan FLOAT NOT NULL,
    FaturaID INT NOT NULL,
    NormalIade TINYINT NOT NULL
)
