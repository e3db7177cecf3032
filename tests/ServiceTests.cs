/*
 * Checks through the running service that a wrong password is refused and that stored points add
 * up per customer.
 */
using Xunit;

public class ServiceTests
{
    [Fact]
    public void WrongPasswordIsRefused()
    {
        var answer = Soap.Post("CARI_PUAN", "wrong", ("CARIKODU", "C1"));
        Assert.Equal("HATA : Hatalı Kullanıcı Bilgisi", answer.Value);
        Assert.Equal("Hatalı Kullanıcı Adı", Soap.Post("SETMESAJ", "wrong", ("KASAKODU", "1"), ("MESAJNO", "1")).Value);
        // GALRAVIA_UPDATE refuses with a soap:Fault, not a result, so the element Post returns is
        // the fault itself.
        var fault = Soap.Post("GALRAVIA_UPDATE", "wrong", ("KASAKODU", "1"));
        Assert.Equal("Fault", fault.Name.LocalName);
        Assert.Contains("Hatalı Kullanıcı Adı", fault.Value);
    }

    [Fact]
    public void PointsAddUpPerCustomer()
    {
        (string, object)[] Movement(string customer, double points, string note) =>
            [("KasaNo", 1), ("CariKodu", customer), ("Tarih", new DateTime(2026, 12, 1, 10, 30, 0)), ("BelgeKodu", "F1"),
             ("Tutar", 100.5), ("Puan", points), ("Aciklama", note)];
        Assert.Equal("OK", Soap.Call("CARI_PUAN_INSERT", Movement("P1", 10, "ilk")));
        Assert.Equal("OK", Soap.Call("CARI_PUAN_INSERT", Movement("P1", 15, "Çağrı Öztürk İşçi şğüı")));
        // The two inserted movements give 10 plus 15; a customer with none gives "0".
        Assert.Equal("25", Soap.Call("CARI_PUAN", ("CARIKODU", "P1")));
        Assert.Equal("0", Soap.Call("CARI_PUAN", ("CARIKODU", "P9")));
        // Exactly one row must hold the Turkish note unchanged, so these characters must survive
        // the trip to the database.
        Assert.Equal(1L, Soap.Scalar("SELECT count(*) FROM TBL_CARI_PUAN_HAREKET WHERE ACIKLAMA = $1", "Çağrı Öztürk İşçi şğüı"));
    }
}
