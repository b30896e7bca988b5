/*
 * Checks SqlHelper's settings readers, its connection set-up and Util's log writer. Keys and
 * catalogs are changed through the Ayar and Katalog helpers and then read back through SqlHelper.
 * Setting changes must show on the next read with no reload. A catalog change shows only after
 * SetConnections rebuilds the derived connections.
 */
using System;
using System.IO;
using Xunit;

namespace NormeNo.Tests
{
    /// <summary>Job 1 (connections and settings) and job 11 (error log).</summary>
    public class AyarlarTests : TestOrtami
    {
        [Fact]
        public void Settings_are_read_from_appSettings_with_their_defaults()
        {
            // Setting every key to null tests the fallback for keys with no value. Of the flags,
            // only DinamikMobileAciklamaEklensin defaults to true.
            foreach (string anahtar in new[] { "ToptanPerakende", "DovizHesaplamaSekli", "WorkdataVeritabaninaYaz", "GeniusVeritabaninaYaz", "SatislarIrsaliyeKaydedilsin", "KapaliFaturaOdemeKasasindanKapat", "VeriAlimiGunBasindan", "DinamikMobileAciklamaEklensin" })
                Ayar(anahtar, null);
            Assert.Equal(1, SqlHelper.ToptanPerakende());
            Assert.Equal(2, SqlHelper.DovizHesaplamaSekli());
            Assert.False(SqlHelper.WorkdataVeritabaninaYaz());
            Assert.False(SqlHelper.GeniusVeritabaninaYaz());
            Assert.False(SqlHelper.SatislarIrsaliyeKaydedilsin());
            Assert.False(SqlHelper.KapaliFaturaOdemeKasasindanKapat());
            Assert.False(SqlHelper.VeriAlimiGunBasindan);
            Assert.True(SqlHelper.DinamikMobileAciklamaEklensin);

            // Flags are switched on with "1" and off with "0". The new values must show on the
            // very next read, so none of these readers may keep an earlier value.
            Ayar("ToptanPerakende", "0");
            Ayar("DovizHesaplamaSekli", "4");
            Ayar("WorkdataVeritabaninaYaz", "1");
            Ayar("GeniusVeritabaninaYaz", "1");
            Ayar("SatislarIrsaliyeKaydedilsin", "1");
            Ayar("KapaliFaturaOdemeKasasindanKapat", "1");
            Ayar("VeriAlimiGunBasindan", "1");
            Ayar("DinamikMobileAciklamaEklensin", "0");
            Assert.Equal(0, SqlHelper.ToptanPerakende());
            Assert.Equal(4, SqlHelper.DovizHesaplamaSekli());
            Assert.True(SqlHelper.WorkdataVeritabaninaYaz());
            Assert.True(SqlHelper.GeniusVeritabaninaYaz());
            Assert.True(SqlHelper.SatislarIrsaliyeKaydedilsin());
            Assert.True(SqlHelper.KapaliFaturaOdemeKasasindanKapat());
            Assert.True(SqlHelper.VeriAlimiGunBasindan);
            Assert.False(SqlHelper.DinamikMobileAciklamaEklensin);
            // The sale and return series stay "SF" and "IF" whatever the flags above hold.
            Assert.Equal("SF", SqlHelper.SatisEvrakSerisi());
            Assert.Equal("IF", SqlHelper.IadeEvrakSerisi());
        }

        [Fact]
        public void Mikro_version_and_derived_catalogs_follow_the_Mikro_connection_string()
        {
            // With the default catalog the version is V16 and the system catalog is MikroDB_V16.
            // The workdata catalog name joins that name, the company and _WORKDATA.
            Assert.True(SqlHelper.IsMikroV16);
            Assert.False(SqlHelper.IsMikroV17);
            Assert.Equal("MikroDB_V16", SqlHelper.MikroSysConn.Database);
            Assert.Equal("MikroDB_V16_" + Firma + "_WORKDATA", SqlHelper.MikroWorkDataConn.Database);

            // A catalog in the MikroDesktop_ form switches the version to V17. Its system catalog
            // is MikroDesktop, with no company suffix.
            Katalog("MikroConnectionString", "MikroDesktop_" + Firma);
            // The test calls SetConnections so that the version flags and derived connections are
            // rebuilt from the new catalog.
            SqlHelper.SetConnections();
            Assert.False(SqlHelper.IsMikroV16);
            Assert.True(SqlHelper.IsMikroV17);
            Assert.Equal("MikroDesktop", SqlHelper.MikroSysConn.Database);
        }

        [Fact]
        public void BaslangicTarihiDuzenle_caps_the_future_and_starts_the_day_when_set()
        {
            DateTime dun = DateTime.Now.AddDays(-1);
            // A start date two days ahead is capped to today at midnight, here still under the
            // default flag.
            Assert.Equal(DateTime.Today, SqlHelper.BaslangicTarihiDuzenle(DateTime.Now.AddDays(2)));
            Ayar("VeriAlimiGunBasindan", "0");
            // With the flag off, a past date passes through unchanged, time of day included.
            Assert.Equal(dun, SqlHelper.BaslangicTarihiDuzenle(dun));
            Ayar("VeriAlimiGunBasindan", "1");
            // With the flag on, the same date is cut back to its midnight.
            Assert.Equal(dun.Date, SqlHelper.BaslangicTarihiDuzenle(dun));
        }

        [Fact]
        public void StringToGuid_and_the_assembly_values()
        {
            Guid guid = Guid.NewGuid();
            Assert.Equal(guid, SqlHelper.StringToGuid(guid.ToString()));
            // A blank string and the N'…'-quoted form are both expected to give Guid.Empty rather
            // than throw.
            Assert.Equal(Guid.Empty, SqlHelper.StringToGuid("  "));
            Assert.Equal(Guid.Empty, SqlHelper.StringToGuid("N'00000000-0000-0000-0000-000000000000'"));
            // AssemblyVersion is compared with the assembly's own version, so the test holds
            // whatever the build number is.
            Assert.Equal("NormeNo", SqlHelper.AssemblyProduct);
            Assert.Equal(typeof(SqlHelper).Assembly.GetName().Version.ToString(), SqlHelper.AssemblyVersion);
        }

        [Fact]
        public void WriteLog_appends_a_line_to_the_days_log_under_App_Data()
        {
            Util.WriteLog("Test Metodu", "birinci mesaj");
            Util.WriteLog("Test Metodu", "ikinci mesaj");
            // Expecting exactly two lines relies on the day's log being empty when the test
            // starts. Each line ends with a tab, the method label, a tab and the message.
            string[] satirlar = File.ReadAllLines(LogDosyasi);
            Assert.Equal(2, satirlar.Length);
            Assert.EndsWith("\tTest Metodu\tikinci mesaj", satirlar[1]);
        }
    }
}
