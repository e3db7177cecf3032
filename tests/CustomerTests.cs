/*
 * Drives the customer methods of the running service end to end through Soap and checks both their
 * answers and, through Soap.Scalar, the rows left in PostgreSQL. The first test's steps depend on
 * each other, while the others read rows that must already be stored, such as customer L1 and
 * document 77.
 */
using System.Text.Json;
using Xunit;

public class CustomerTests
{
    static (string, object)[] Customer(string id, string name, DateTime birth, string identifier) =>
        [("ID", id), ("TELEFON", "5551112233"), ("CARIADI", name), ("VERGIDAIRESI", "Kadıköy"), ("VERGINO", "1234567890"),
         ("EMAIL", "a@b.c"), ("SUBEADI", "MERKEZ"), ("ADRES", "Moda Cad."), ("IL", "İstanbul"), ("ILCE", "Kadıköy"),
         ("ACIKLAMA", ""), ("TCKIMLIKNO", "11111111111"), ("DOGUMTARIHI", birth), ("MEDENIHALI", "E"),
         ("EVLILIKYILDONUMU", DateTime.MinValue), ("CINSIYET", "K"), ("IDENTIFIER", identifier), ("ALIAS", "urn:mail:pk"),
         ("TITLE", "Ünvan"), ("TYPE", "Ozel"), ("AKTIF", true), ("CREATEDATE", DateTime.MinValue), ("SMSGONDERILMESIN", false)];

    /// <summary>
    /// Single makes the test fail unless the JSON array answer holds exactly one element.
    /// </summary>
    static JsonElement Found(string method, string name, string value) =>
        JsonDocument.Parse(Soap.Call(method, (name, value))).RootElement.EnumerateArray().Single();

    [Fact]
    public void SavedCustomerIsFoundChangedAndCopiedToAccounting()
    {
        // An empty id makes CARI_INSERT_UPDATE add a customer and answer its new id; finding it by
        // telephone then needs no other stored customer with 5551112233.
        string id = Soap.Call("CARI_INSERT_UPDATE", Customer("", "Şule Çağlayan", new DateTime(1980, 5, 1), "11111111111"));
        var saved = Found("CARI_LIST", "TELEFON", "5551112233");
        Assert.Equal(id, saved.GetProperty("ID").ToString());
        Assert.Equal("Şule Çağlayan", saved.GetProperty("CARIADI").GetString());
        string code = saved.GetProperty("CARIKODU").GetString();

        // Sending the same id updates that customer; a MinValue birth date and an empty identifier
        // must leave the values stored before, as the next asserts check.
        Assert.Equal(id, Soap.Call("CARI_INSERT_UPDATE", Customer(id, "Şule Işık", DateTime.MinValue, "")));
        var changed = Found("CARI_LIST_BYCODE", "CARIKODU", code);
        Assert.Equal("Şule Işık", changed.GetProperty("CARIADI").GetString());
        Assert.StartsWith("1980-05-01", changed.GetProperty("DOGUMTARIHI").GetString());
        Assert.Equal("11111111111", changed.GetProperty("IDENTIFIER").GetString());
        // The new name must already be in TBL_MIKRO_CARI when the call answers, read there by
        // customer code.
        Assert.Equal("Şule Işık", Soap.Scalar("SELECT CARIADI FROM TBL_MIKRO_CARI WHERE CARIKODU = $1", code));
        Assert.Equal("", Soap.Call("CARI_LIST", ("TELEFON", "5550000000")));
    }

    [Fact]
    public void LimitsFollowTheMovements()
    {
        var limit = Found("CARI_KREDI_LIMITI", "CARIKODU", "L1");
        Assert.Equal(350, limit.GetProperty("BAKIYE").GetDouble());
        Assert.Equal(650, limit.GetProperty("KALAN").GetDouble());
        Assert.Equal("300", Soap.Call("CARI_AYLIK_RISK_LIMITI", ("CARIKODU", "L1")));
        Assert.Equal("[]", Soap.Call("CARI_KREDI_LIMITI", ("CARIKODU", "YOK")));
    }

    [Fact]
    public void MovementReportsAndDetail()
    {
        string byCode = Soap.Call("CARI_HAREKET_RAPORU_BYCODE", ("CARIKODU", "L1"));
        // Both reports must match text for text, so customer id 1001 has to be the one coded L1.
        Assert.Equal(byCode, Soap.Call("CARI_HAREKET_RAPORU", ("CARIID", "1001")));
        var movement = JsonDocument.Parse(byCode).RootElement.EnumerateArray().Select(m => m.GetProperty("BELGEKODU").GetString());
        Assert.Equal(["F76", "F77", "T78"], movement);
        var lines = JsonDocument.Parse(Soap.Call("CARI_HAREKET_DETAY", ("BELGEID", "77"), ("HAREKETTIPID", "1"))).RootElement;
        Assert.Equal(["Çay", "Şeker"], lines.EnumerateArray().Select(l => l.GetProperty("STOKADI").GetString()));
        var card = JsonDocument.Parse(Soap.Call("CARI_SOSYAL_KART_RAPORU", ("CARIKODU", "L1"))).RootElement;
        Assert.Equal([40.0, 60.0], card.EnumerateArray().Select(m => m.GetProperty("TUTAR").GetDouble()));
    }

    [Fact]
    public void EInvoiceIsQueued()
    {
        Assert.Equal("OK", Soap.Call("EFATURA_SEND_INSERT", ("BELGEKODU", "E1"), ("Gun", "5"), ("Ay", "12"), ("Yil", "2026"),
            ("TUTAR", "120.5"), ("VKN", "1234567890"), ("CARIADI", "Güneş Ltd"), ("KASANO", "3"), ("EFATURAID", "ID1"),
            ("EFATURAUUID", "U1"), ("TARGETPK", "PK"), ("CARIEMAIL", "x@y.z"), ("EARSIV", "1")));
        // Day, month and year sent as separate strings must be stored as one date, and the string
        // "1" for EARSIV as true.
        Assert.Equal(new DateTime(2026, 12, 5), Soap.Scalar("SELECT BELGETARIHI FROM TBL_EFATURA_SEND WHERE BELGEKODU = $1 AND EARSIV AND CARIADI = 'Güneş Ltd' AND TUTAR = 120.5", "E1"));
    }
}
