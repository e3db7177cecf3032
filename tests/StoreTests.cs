/*
 * Exercises the store and till methods through the running service against rows and files the
 * database and service folders must already hold, such as receipts of till 001, voucher A100 and
 * order requests T1 and T2. Several tests change what they read, deleting a request, closing an
 * order or using up a voucher, so each expects its starting data to be fresh.
 */
using System.Text.Json;
using Xunit;

public class StoreTests
{
    [Fact]
    public void ReceiptWithItsLines()
    {
        // The receipt is found by till code and exact time; one minute later it is not found.
        var receipt = JsonDocument.Parse(Soap.Call("GETFIS", ("KASAKODU", "001"), ("BELGETARIHI", new DateTime(2026, 12, 1, 10, 30, 0)))).RootElement;
        Assert.Equal("L1", receipt.GetProperty("CARIKODU").GetString());
        Assert.Equal(30, receipt.GetProperty("TUTAR").GetDouble());
        Assert.Equal([11, 12], receipt.GetProperty("ROWS").EnumerateArray().Select(r => r.GetProperty("PLUNO").GetInt32()));
        Assert.Equal("HATA : Fiş Bulunamadı.!", Soap.Call("GETFIS", ("KASAKODU", "001"), ("BELGETARIHI", new DateTime(2026, 12, 1, 10, 31, 0))));
    }

    // Web.config: the till's folder C:\POS\ is kept in TARGETPATH; the update package lies in PATHMESAJ
    [Fact]
    public void TillMessageBringsTheUpdatePackage()
    {
        const string message = "/var/lib/renrora/pos/MESAJ.007", package = "/var/lib/renrora/mesaj/GALRAVIA.zip";
        // Without the package the first GALRAVIA_UPDATE answers empty and rewrites the message
        // file with the not-found text.
        File.Delete(package);
        Soap.Call("SETMESAJ", ("KASAKODU", "7"), ("MESAJNO", "6666"));
        // Till code 7 leads to MESAJ.007, and the message number becomes its first line.
        Assert.Equal("6666", File.ReadAllLines(message)[0]);
        Assert.Equal("", Soap.Call("GALRAVIA_UPDATE", ("KASAKODU", "7")));
        Assert.EndsWith("Bulunamadı", File.ReadAllLines(message)[0]);

        // Once these four bytes are the package, GALRAVIA_UPDATE must return them base64-encoded.
        File.WriteAllBytes(package, [80, 75, 5, 6]);
        Soap.Call("SETMESAJ", ("KASAKODU", "007"), ("MESAJNO", "6666"));
        Assert.Equal(Convert.ToBase64String([80, 75, 5, 6]), Soap.Call("GALRAVIA_UPDATE", ("KASAKODU", "7")));
        Assert.Equal("", Soap.Call("GALRAVIA_UPDATE", ("KASAKODU", "9")));
    }

    [Fact]
    public void ShoppingVoucherGoesDownWithUse()
    {
        (string, object)[] Use(string branch, string customer) =>
            [("subeAdi", branch), ("kasaNo", 1), ("fisNo", "F9"), ("cekNo", "A100"), ("cariKodu", customer), ("tutar", 30), ("fisTutari", 45.5)];
        Assert.Equal("100", Soap.Call("ALISVERIS_CEK_KONTROL", ("CEKNO", "A100")));
        Assert.Equal("OK", Soap.Call("ALISVERIS_CEK_HAREKETI_EKLE", Use("", "")));
        Assert.Equal("OK", Soap.Call("ALISVERIS_CEK_HAREKETI_EKLE", Use("MERKEZ", "L1")));
        // Starting at 100, two uses of 30 leave 40, the first accepted with an empty branch and
        // customer.
        Assert.Equal("40", Soap.Call("ALISVERIS_CEK_KONTROL", ("CEKNO", "A100")));
        Assert.Equal("AKTİF DEĞİL", Soap.Call("ALISVERIS_CEK_KONTROL", ("CEKNO", "A200")));
        Assert.Equal("ALIŞ VERİŞ ÇEKİ BULUNMADI", Soap.Call("ALISVERIS_CEK_KONTROL", ("CEKNO", "A999")));
    }

    [Fact]
    public void GiftVoucherIsUsedOnce()
    {
        Assert.Equal("OK", Soap.Call("HEDIYE_CEK_EKLE", ("KasaNo", 1), ("CekNo", "H1"), ("CariAdi", "Ayşe Öz"), ("Tutar", 25)));
        Assert.Equal("25", Soap.Call("HEDIYE_CEK_KONTROL", ("CEKNO", "H1")));
        // A second HEDIYE_CEK_EKLE for H1 fails in the database, and the service answers with the
        // SqlException text after HATA.
        Assert.StartsWith("HATA : System.Data.SqlClient.SqlException", Soap.Call("HEDIYE_CEK_EKLE", ("KasaNo", 1), ("CekNo", "H1"), ("CariAdi", "x"), ("Tutar", 5)));
        Assert.Equal("OK", Soap.Call("HEDIYE_CEK_INSERT", ("KasaNo", 2), ("Tarih", new DateTime(2026, 12, 13, 12, 0, 0)),
            ("BelgeKodu", "F5"), ("Tutar", 25), ("CekNo", "H1")));
        // After HEDIYE_CEK_INSERT uses H1, the check answers with the used text instead of the
        // amount.
        Assert.Equal("DAHA ÖNCE KULLANLMIŞ", Soap.Call("HEDIYE_CEK_KONTROL", ("CEKNO", "H1")));
        Assert.Equal("HEDİYE ÇEK BULUNMADI", Soap.Call("HEDIYE_CEK_KONTROL", ("CEKNO", "H9")));
    }

    /// <summary>
    /// These answers are a JSON object whose Table array holds the rows; ToString gives numbers as
    /// written, so MIKTAR compares as 5.0.
    /// </summary>
    static IEnumerable<string> Column(string json, string name) =>
        JsonDocument.Parse(json).RootElement.GetProperty("Table").EnumerateArray().Select(r => r.GetProperty(name).ToString());

    [Fact]
    public void OrderRequestsListedAndDeleted()
    {
        Assert.Equal(["T1", "T2"], Column(Soap.Call("SIPARIS_TALEP_MAIN_LIST", ("BelgeKodu", "")), "BELGEKODU"));
        Assert.Equal(["2"], Column(Soap.Call("SIPARIS_TALEP_MAIN_LIST", ("BelgeKodu", "T2")), "ID"));
        Assert.Equal(["5.0", "3.0"], Column(Soap.Call("SIPARIS_TALEP_DETAY_LIST", ("BelgeKodu", "T1")), "MIKTAR"));
        Assert.Equal("OK", Soap.Call("SIPARIS_TALEP_MAIN_DELETE", ("BelgeId", 1)));
        Assert.Equal(["T2"], Column(Soap.Call("SIPARIS_TALEP_MAIN_LIST", ("BelgeKodu", "")), "BELGEKODU"));
        // Deleting request 1 must also remove its detail rows; count(*) comes back as a long.
        Assert.Equal(0L, Soap.Scalar("SELECT count(*) FROM TBL_SIPARIS_TALEP_DETAY WHERE TALEPID = 1"));
    }

    [Fact]
    public void DepotOrderTakenLeavesTheList()
    {
        Assert.Equal(["S1", "S2"], Column(Soap.Call("SIPARIS_MAIN_LIST", ("depoId", 5)), "BELGEKODU"));
        Assert.Equal(["4.0", "6.0"], Column(Soap.Call("SIPARIS_DETAY_LIST", ("belgeId", 1)), "MIKTAR"));
        Assert.Equal("OK", Soap.Call("SIPARIS_MAIN_UPDATE", ("belgeId", 1)));
        Assert.Equal(["S2"], Column(Soap.Call("SIPARIS_MAIN_LIST", ("depoId", 5)), "BELGEKODU"));
        Assert.Equal("I", Soap.Scalar("SELECT DURUMU FROM TBL_SIPARIS_MAIN WHERE ID = 1"));
    }

    [Fact]
    public void StockBalancePerDepot()
    {
        var balance = JsonDocument.Parse(Soap.Call("STOK_BAKIYE_REPORT", ("BARKOD", "8690000000001"))).RootElement.EnumerateArray();
        // Concatenation prints each JsonElement's raw text, so balances read 7.0 and 5.0.
        Assert.Equal(["1:7.0", "2:5.0"], balance.Select(b => b.GetProperty("DEPOID") + ":" + b.GetProperty("BAKIYE")));
        Assert.Equal("[]", Soap.Call("STOK_BAKIYE_REPORT", ("BARKOD", "0000")));
    }
}
