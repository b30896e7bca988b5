-- Mikro company catalog (MikroDB_V16_<firma>, MikroDesktop_<firma>) for the SQL Server stand-in of NormeNo's tests
-- and example: only the tables and columns NormeNo's statements name, typed as Mikro types them. Written for this
-- project; not Mikro's, Microsoft's or Genius's code. No rows: tests and the example bring their own data.

CREATE TABLE CARI_HESAPLAR (
  cari_RECno int IDENTITY(1,1) PRIMARY KEY, cari_Guid uniqueidentifier DEFAULT NEWID(),
  cari_DBCno smallint, cari_SpecRECno int, cari_iptal bit, cari_fileid smallint, cari_hidden bit, cari_kilitli bit,
  cari_degisti bit, cari_checksum int, cari_create_user smallint, cari_create_date datetime, cari_lastup_user smallint,
  cari_lastup_date datetime, cari_special1 nvarchar(4), cari_special2 nvarchar(4), cari_special3 nvarchar(4),
  cari_MainProgramNo tinyint, cari_VersionNo nvarchar(16), cari_MenuNo nvarchar(16), cari_MikroSpecial1 nvarchar(4),
  cari_MikroSpecial2 nvarchar(4), cari_MikroSpecial3 nvarchar(4), cari_ExternalProgramType tinyint,
  cari_ExternalProgramId nvarchar(40), cari_Hash int,
  cari_kod nvarchar(25), cari_unvan1 nvarchar(127), cari_unvan2 nvarchar(127), cari_hareket_tipi tinyint,
  cari_baglanti_tipi tinyint, cari_stok_alim_cinsi tinyint, cari_stok_satim_cinsi tinyint, cari_muh_kod nvarchar(40),
  cari_muh_kod1 nvarchar(40), cari_muh_kod2 nvarchar(40), cari_doviz_cinsi tinyint, cari_doviz_cinsi1 tinyint,
  cari_doviz_cinsi2 tinyint, cari_vade_fark_yuz float, cari_vade_fark_yuz1 float, cari_vade_fark_yuz2 float,
  cari_KurHesapSekli tinyint, cari_vdaire_adi nvarchar(50), cari_vdaire_no nvarchar(15), cari_sicil_no nvarchar(15),
  cari_VergiKimlikNo nvarchar(10), cari_satis_fk int, cari_odeme_cinsi tinyint, cari_odeme_gunu tinyint,
  cari_odemeplan_no int, cari_opsiyon_gun int, cari_cariodemetercihi tinyint, cari_fatura_adres_no int, cari_sevk_adres_no int,
  cari_banka_tcmb_kod1 nvarchar(4), cari_banka_tcmb_subekod1 nvarchar(8), cari_banka_tcmb_ilkod1 nvarchar(3), cari_banka_hesapno1 nvarchar(30), cari_banka_swiftkodu1 nvarchar(25),
  cari_banka_tcmb_kod2 nvarchar(4), cari_banka_tcmb_subekod2 nvarchar(8), cari_banka_tcmb_ilkod2 nvarchar(3), cari_banka_hesapno2 nvarchar(30), cari_banka_swiftkodu2 nvarchar(25),
  cari_banka_tcmb_kod3 nvarchar(4), cari_banka_tcmb_subekod3 nvarchar(8), cari_banka_tcmb_ilkod3 nvarchar(3), cari_banka_hesapno3 nvarchar(30), cari_banka_swiftkodu3 nvarchar(25),
  cari_banka_tcmb_kod4 nvarchar(4), cari_banka_tcmb_subekod4 nvarchar(8), cari_banka_tcmb_ilkod4 nvarchar(3), cari_banka_hesapno4 nvarchar(30), cari_banka_swiftkodu4 nvarchar(25),
  cari_banka_tcmb_kod5 nvarchar(4), cari_banka_tcmb_subekod5 nvarchar(8), cari_banka_tcmb_ilkod5 nvarchar(3), cari_banka_hesapno5 nvarchar(30), cari_banka_swiftkodu5 nvarchar(25),
  cari_banka_tcmb_kod6 nvarchar(4), cari_banka_tcmb_subekod6 nvarchar(8), cari_banka_tcmb_ilkod6 nvarchar(3), cari_banka_hesapno6 nvarchar(30), cari_banka_swiftkodu6 nvarchar(25),
  cari_banka_tcmb_kod7 nvarchar(4), cari_banka_tcmb_subekod7 nvarchar(8), cari_banka_tcmb_ilkod7 nvarchar(3), cari_banka_hesapno7 nvarchar(30), cari_banka_swiftkodu7 nvarchar(25),
  cari_banka_tcmb_kod8 nvarchar(4), cari_banka_tcmb_subekod8 nvarchar(8), cari_banka_tcmb_ilkod8 nvarchar(3), cari_banka_hesapno8 nvarchar(30), cari_banka_swiftkodu8 nvarchar(25),
  cari_banka_tcmb_kod9 nvarchar(4), cari_banka_tcmb_subekod9 nvarchar(8), cari_banka_tcmb_ilkod9 nvarchar(3), cari_banka_hesapno9 nvarchar(30), cari_banka_swiftkodu9 nvarchar(25),
  cari_banka_tcmb_kod10 nvarchar(4), cari_banka_tcmb_subekod10 nvarchar(8), cari_banka_tcmb_ilkod10 nvarchar(3), cari_banka_hesapno10 nvarchar(30), cari_banka_swiftkodu10 nvarchar(25),
  cari_EftHesapNum tinyint, cari_Ana_cari_kodu nvarchar(25), cari_satis_isk_kod nvarchar(4), cari_sektor_kodu nvarchar(25),
  cari_bolge_kodu nvarchar(25), cari_grup_kodu nvarchar(25), cari_temsilci_kodu nvarchar(25), cari_muhartikeli nvarchar(10),
  cari_firma_acik_kapal bit, cari_BUV_tabi_fl bit, cari_cari_kilitli_flg bit, cari_etiket_bas_fl bit, cari_Detay_incele_flg bit,
  cari_efatura_fl bit, cari_POS_ongpesyuzde float, cari_POS_ongtaksayi float, cari_POS_ongIskOran float,
  cari_kaydagiristarihi datetime, cari_KabEdFCekTutar float, cari_hal_caritip tinyint, cari_HalKomYuzdesi float,
  cari_TeslimSuresi smallint, cari_wwwadresi nvarchar(30), cari_EMail nvarchar(127), cari_CepTel nvarchar(20),
  cari_VarsayilanGirisDepo int, cari_VarsayilanCikisDepo int, cari_Portal_Enabled bit, cari_Portal_PW nvarchar(127),
  cari_BagliOrtaklisa_Firma int, cari_kampanyakodu nvarchar(4), cari_b_bakiye_degerlendirilmesin_fl bit,
  cari_a_bakiye_degerlendirilmesin_fl bit, cari_b_irsbakiye_degerlendirilmesin_fl bit, cari_a_irsbakiye_degerlendirilmesin_fl bit,
  cari_b_sipbakiye_degerlendirilmesin_fl bit, cari_a_sipbakiye_degerlendirilmesin_fl bit, cari_KrediRiskTakibiVar_flg bit,
  cari_ufrs_fark_muh_kod nvarchar(40), cari_ufrs_fark_muh_kod1 nvarchar(40), cari_ufrs_fark_muh_kod2 nvarchar(40), cari_odeme_sekli tinyint,
  cari_TeminatMekAlacakMuhKodu nvarchar(40), cari_TeminatMekAlacakMuhKodu1 nvarchar(40), cari_TeminatMekAlacakMuhKodu2 nvarchar(40),
  cari_TeminatMekBorcMuhKodu nvarchar(40), cari_TeminatMekBorcMuhKodu1 nvarchar(40), cari_TeminatMekBorcMuhKodu2 nvarchar(40),
  cari_VerilenDepozitoTeminatMuhKodu nvarchar(40), cari_VerilenDepozitoTeminatMuhKodu1 nvarchar(40), cari_VerilenDepozitoTeminatMuhKodu2 nvarchar(40),
  cari_AlinanDepozitoTeminatMuhKodu nvarchar(40), cari_AlinanDepozitoTeminatMuhKodu1 nvarchar(40), cari_AlinanDepozitoTeminatMuhKodu2 nvarchar(40),
  cari_def_efatura_cinsi tinyint, cari_otv_tevkifatina_tabii_fl bit, cari_KEP_adresi nvarchar(80), cari_efatura_baslangic_tarihi datetime,
  cari_mutabakat_mail_adresi nvarchar(80), cari_mersis_no nvarchar(25), cari_istasyon_cari_kodu nvarchar(25), cari_gonderionayi_sms bit,
  cari_gonderionayi_email bit, cari_eirsaliye_fl bit, cari_eirsaliye_baslangic_tarihi datetime)

CREATE TABLE CARI_HESAP_HAREKETLERI (
  cha_RECno int IDENTITY(1,1) PRIMARY KEY, cha_Guid uniqueidentifier DEFAULT NEWID(),
  cha_DBCno smallint, cha_SpecRECno int, cha_iptal bit, cha_fileid smallint, cha_hidden bit, cha_kilitli bit, cha_degisti bit,
  cha_checksum int, cha_create_user smallint, cha_create_date datetime, cha_lastup_user smallint, cha_lastup_date datetime,
  cha_special1 nvarchar(4), cha_special2 nvarchar(4), cha_special3 nvarchar(4),
  cha_evrak_tip tinyint, cha_evrakno_seri nvarchar(20), cha_evrakno_sira int, cha_satir_no int, cha_tarihi datetime, cha_tip tinyint,
  cha_cinsi tinyint, cha_normal_Iade tinyint, cha_tpoz tinyint, cha_ticaret_turu tinyint, cha_trefno nvarchar(25),
  cha_belge_no nvarchar(50), cha_belge_tarih datetime, cha_aciklama nvarchar(40), cha_satici_kodu nvarchar(25),
  cha_projekodu nvarchar(25), cha_cari_cins tinyint, cha_kod nvarchar(25), cha_ciro_cari_kodu nvarchar(25), cha_d_cins tinyint,
  cha_d_kur float, cha_altd_kur float, cha_srmrkkodu nvarchar(25), cha_kasa_hizmet tinyint, cha_kasa_hizkod nvarchar(25),
  cha_karsidgrupno tinyint, cha_meblag float, cha_aratoplam float, cha_vade int,
  cha_ft_iskonto1 float, cha_ft_iskonto2 float, cha_ft_iskonto3 float, cha_ft_iskonto4 float, cha_ft_iskonto5 float, cha_ft_iskonto6 float,
  cha_ft_masraf1 float, cha_ft_masraf2 float, cha_ft_masraf3 float, cha_ft_masraf4 float, cha_yuvarlama float,
  cha_vergi1 float, cha_vergi2 float, cha_vergi3 float, cha_vergi4 float, cha_vergi5 float,
  cha_vergi6 float, cha_vergi7 float, cha_vergi8 float, cha_vergi9 float, cha_vergi10 float, cha_pos_hareketi tinyint)

CREATE TABLE STOK_HAREKETLERI (
  sth_RECno int IDENTITY(1,1) PRIMARY KEY, sth_Guid uniqueidentifier DEFAULT NEWID(),
  sth_DBCno smallint, sth_SpecRECno int, sth_iptal bit, sth_fileid smallint, sth_hidden bit, sth_kilitli bit, sth_degisti bit,
  sth_checksum int, sth_create_user smallint, sth_create_date datetime, sth_lastup_user smallint, sth_lastup_date datetime,
  sth_special1 nvarchar(4), sth_special2 nvarchar(4), sth_special3 nvarchar(4),
  sth_tarih datetime, sth_tip tinyint, sth_cins tinyint, sth_normal_iade tinyint, sth_evraktip tinyint, sth_evrakno_seri nvarchar(20),
  sth_evrakno_sira int, sth_satirno int, sth_belge_no nvarchar(50), sth_belge_tarih datetime, sth_stok_kod nvarchar(25),
  sth_aciklama nvarchar(50), sth_cari_cinsi tinyint, sth_cari_kodu nvarchar(25), sth_plasiyer_kodu nvarchar(25),
  sth_isemri_gider_kodu nvarchar(25), sth_har_doviz_cinsi tinyint, sth_har_doviz_kuru float, sth_alt_doviz_kuru float,
  sth_stok_doviz_cinsi tinyint, sth_stok_doviz_kuru float, sth_miktar float, sth_miktar2 float, sth_birim_pntr tinyint, sth_tutar float,
  sth_iskonto1 float, sth_iskonto2 float, sth_iskonto3 float, sth_iskonto4 float, sth_iskonto5 float, sth_iskonto6 float,
  sth_masraf1 float, sth_masraf2 float, sth_masraf3 float, sth_masraf4 float, sth_vergi_pntr tinyint, sth_vergi float,
  sth_fat_uid uniqueidentifier, sth_fat_recid_recno int, sth_giris_depo_no int, sth_cikis_depo_no int,
  sth_malkbl_sevk_tarihi datetime, sth_cari_srm_merkezi nvarchar(25), sth_stok_srm_merkezi nvarchar(25), sth_fiyat_liste_no int,
  sth_parti_kodu nvarchar(25), sth_lot_no int, sth_proje_kodu nvarchar(25), sth_pos_satis tinyint)

CREATE TABLE STOK_HAREKETLERI_EK (
  sthek_RECno int IDENTITY(1,1) PRIMARY KEY, sthek_Guid uniqueidentifier DEFAULT NEWID(),
  sthek_DBCno smallint, sthek_SpecRECno int, sthek_iptal bit, sthek_fileid smallint, sthek_hidden bit, sthek_kilitli bit,
  sthek_degisti bit, sthek_checksum int, sthek_create_user smallint, sthek_create_date datetime, sthek_lastup_user smallint,
  sthek_lastup_date datetime, sthek_special1 nvarchar(4), sthek_special2 nvarchar(4), sthek_special3 nvarchar(4),
  sthek_related_uid uniqueidentifier, sth_subesip_uid uniqueidentifier, sth_bkm_uid uniqueidentifier, sth_karsikons_uid uniqueidentifier,
  sth_rez_uid uniqueidentifier, sth_optamam_uid uniqueidentifier, sth_iadeTlp_uid uniqueidentifier, sth_HalSatis_uid uniqueidentifier,
  sth_ciroprim_uid uniqueidentifier, sth_iade_evrak_seri nvarchar(20), sth_iade_evrak_sira int, sth_yat_tes_kodu nvarchar(25),
  sth_ihracat_kredi_kodu nvarchar(25), sth_diib_belge_no nvarchar(25), sth_diib_satir_no int, sth_mensey_ulke_tipi tinyint,
  sth_mensey_ulke_kodu nvarchar(4), sth_halrehmiktari float, sth_halrehfiyati float, sth_halsandikmiktari float,
  sth_halsandikfiyati float, sth_halsandikkdvtutari float, sth_HalKomisyonuKdv float, sth_HalRusum float, sth_satistipi tinyint,
  sth_vardiya_tarihi datetime, sth_vardiya_no tinyint, sth_direkt_iscilik_1 float, sth_direkt_iscilik_2 float,
  sth_direkt_iscilik_3 float, sth_direkt_iscilik_4 float, sth_direkt_iscilik_5 float, sth_genel_uretim_1 float,
  sth_genel_uretim_2 float, sth_genel_uretim_3 float, sth_genel_uretim_4 float, sth_genel_uretim_5 float,
  sth_fis_tarihi2 datetime, sth_fis_sirano2 int, sth_fiyfark_esas_evrak_seri nvarchar(20), sth_fiyfark_esas_evrak_sira int,
  sth_fiyfark_esas_satir_no int, sth_istisna nvarchar(4), sth_otv_tevkifat_turu tinyint, sth_otv_tevkifat_tutari float,
  sth_servishar_uid uniqueidentifier, sth_bakimsarf_uid uniqueidentifier)

CREATE TABLE EVRAK_ACIKLAMALARI (
  egk_RECno int IDENTITY(1,1) PRIMARY KEY, egk_Guid uniqueidentifier DEFAULT NEWID(),
  egk_DBCno smallint, egk_SpecRECno int, egk_iptal bit, egk_fileid smallint, egk_hidden bit, egk_kilitli bit, egk_degisti bit,
  egk_checksum int, egk_create_user smallint, egk_create_date datetime, egk_lastup_user smallint, egk_lastup_date datetime,
  egk_special1 nvarchar(4), egk_special2 nvarchar(4), egk_special3 nvarchar(4),
  egk_dosyano smallint, egk_evr_tip tinyint, egk_evr_seri nvarchar(20), egk_evr_sira int, egk_evr_ustkod nvarchar(25),
  egk_evracik1 nvarchar(127), egk_evracik2 nvarchar(127), egk_evracik3 nvarchar(127), egk_evracik4 nvarchar(127), egk_evracik5 nvarchar(127),
  egk_evracik6 nvarchar(127), egk_evracik7 nvarchar(127), egk_evracik8 nvarchar(127), egk_evracik9 nvarchar(127), egk_evracik10 nvarchar(127))

CREATE TABLE BARKOD_TANIMLARI (bar_RECno int IDENTITY(1,1) PRIMARY KEY, bar_Guid uniqueidentifier DEFAULT NEWID(),
  bar_kodu nvarchar(50), bar_stokkodu nvarchar(25))
CREATE TABLE STOKLAR (sto_RECno int IDENTITY(1,1) PRIMARY KEY, sto_Guid uniqueidentifier DEFAULT NEWID(),
  sto_kod nvarchar(25), sto_isim nvarchar(127))
CREATE TABLE STOK_REYONLARI (ryn_RECno int IDENTITY(1,1) PRIMARY KEY, ryn_Guid uniqueidentifier DEFAULT NEWID(),
  ryn_kod nvarchar(25), ryn_ismi nvarchar(40))
CREATE TABLE STOK_SATIS_FIYAT_LISTELERI (sfiyat_RECno int IDENTITY(1,1) PRIMARY KEY, sfiyat_Guid uniqueidentifier DEFAULT NEWID(),
  sfiyat_stokkod nvarchar(25), sfiyat_listesirano int, sfiyat_deposirano int, sfiyat_odemeplan int, sfiyat_birim_pntr tinyint,
  sfiyat_fiyati float)
CREATE TABLE ODEME_EMIRLERI (sck_RECno int IDENTITY(1,1) PRIMARY KEY, sck_Guid uniqueidentifier DEFAULT NEWID(),
  sck_tip tinyint, sck_refno nvarchar(25))
CREATE TABLE CARI_PERSONEL_TANIMLARI (cari_per_RECno int IDENTITY(1,1) PRIMARY KEY, cari_per_Guid uniqueidentifier DEFAULT NEWID(),
  cari_per_kod nvarchar(25), cari_per_adi nvarchar(50), cari_per_soyadi nvarchar(50), cari_per_tip tinyint, cari_per_lastup_date datetime)
CREATE TABLE CARI_PERSONEL_TANIMLARI_USER (Record_uid uniqueidentifier, PersonelSifresi nvarchar(50), AdminKullanici bit)
CREATE TABLE DEPOLAR (dep_RECno int IDENTITY(1,1) PRIMARY KEY, dep_Guid uniqueidentifier DEFAULT NEWID(),
  dep_no int, dep_adi nvarchar(50), dep_VersionNo nvarchar(16))
