namespace NormeNo
{
    /// <summary>
    /// Genius puan işlem tipi; sayı değeri GENIUS3.REASON_TYPE.CODE olarak gönderilir.
    /// </summary>
    public enum GeniusPuanIslemTipi
    {
        Kazanma = 1,
        Harcama = 2,
        Satis = 3,
        NormalIade = 4
    }
}
