/*
 * Checks IPControlDLLClass directly: P-192 ECDH between two instances, the fixed 24-byte export of
 * coordinates and secret, refusal of an off-curve point, the built-in self test, PIN encryption in
 * three output forms, and AES-128 through both its byte and string interfaces. Values pass between
 * instances as strings of decimal bytes joined by spaces. The "0 " in front adds a leading zero
 * byte, so a coordinate is read as positive.
 */
using System;
using System.Linq;
using IPControlDLL;
using Org.BouncyCastle.Math;
using Xunit;

public class IPControlDLLTests
{
    static byte[] Hex(string h)
    {
        // Two hex characters make one byte; an odd trailing character would be dropped.
        return Enumerable.Range(0, h.Length / 2).Select(i => Convert.ToByte(h.Substring(i * 2, 2), 16)).ToArray();
    }

    [Fact]
    public void EcdhGivesBothSidesTheSamePassword()
    {
        IPControlDLLClass a = new IPControlDLLClass(), b = new IPControlDLLClass();
        a.GenerateKeyPair("P-192", "ECDH");
        b.GenerateKeyPair("P-192", "ECDH");
        a.GenerateSecret("0 " + b.GetPublicXString(), "0 " + b.GetPublicYString());
        b.GenerateSecret("0 " + a.GetPublicXString(), "0 " + a.GetPublicYString());
        // Each side combines its own key with the other's public point, so equal passwords show
        // that the agreement worked.
        Assert.Equal(a.MyPassword, b.MyPassword);
        Assert.NotEqual(new byte[16], a.MyPassword);
    }

    [Fact]
    public void EcdhKeepsEveryByteOfShortAndHighValues()
    {
        IPControlDLLClass a = new IPControlDLLClass(), b = new IPControlDLLClass();
        // a coordinate below 2^183 is still exported in 24 bytes
        do a.GenerateKeyPair("P-192", "ECDH"); while (new BigInteger(1, a.GetPublicXBytes()).BitLength > 183);
        Assert.Equal(24, a.GetPublicXBytes().Length);
        // a coordinate with its top bit set, given without a leading "0", is read as positive
        do b.GenerateKeyPair("P-192", "ECDH"); while (b.GetPublicXBytes()[0] < 0x80);
        a.GenerateSecret(b.GetPublicXString(), b.GetPublicYString());
        b.GenerateSecret("0 " + a.GetPublicXString(), "0 " + a.GetPublicYString());
        Assert.Equal(a.MyPassword, b.MyPassword);

        // a shared secret below 2^183 keeps its 24 bytes, and the password is bytes 2 to 17
        do { b.GenerateKeyPair("P-192", "ECDH"); a.GenerateSecret("0 " + b.GetPublicXString(), "0 " + b.GetPublicYString()); }
        while (new BigInteger(1, a.MySecret).BitLength > 183);
        Assert.Equal(24, a.MySecret.Length);
        Assert.Equal(a.MySecret.Skip(2).Take(16), a.MyPassword);
    }

    [Fact]
    public void PointOffTheCurveIsRefused()
    {
        IPControlDLLClass a = new IPControlDLLClass();
        a.GenerateKeyPair("P-192", "ECDH");
        string x = "0 " + a.GetPublicXString();
        // Using X as both coordinates gives a point the test expects to lie off the curve, which
        // must raise ArgumentException.
        Assert.Throws<ArgumentException>(() => a.GenerateSecret(x, x));
    }

    [Fact]
    public void EcdhSelfTestAgrees()
    {
        IPControlDLLClass a = new IPControlDLLClass();
        a.ecdh_test();
        Assert.Equal(a.Test1, a.Test2);
    }

    [Fact]
    public void PinIsEncryptedWithTheIdentifier()
    {
        IPControlDLLClass a = new IPControlDLLClass();
        // Worked out apart from the library: "1234" padded to 1234FFFF and rotated 32 times with
        // the key bytes of 1000001.
        Assert.Equal("939DD8D7", a.EncryptedPIN("1234", "1000001"));
        // The same PIN result is returned as hex text, as a UInt32, and as bytes with the most
        // significant first.
        Assert.Equal(0x939DD8D7u, a.EncryptedPIN_UINT32("1234", "1000001"));
        Assert.Equal(new byte[] { 0x93, 0x9D, 0xD8, 0xD7 }, a.EncryptedPINbytes("1234", "1000001"));
    }

    [Fact]
    public void Aes128MatchesFips197()
    {
        IPControlDLLClass a = new IPControlDLLClass();
        byte[] key = Hex("000102030405060708090a0b0c0d0e0f");
        byte[] enc = a.EncryptBytesWithKeyBytes(Hex("00112233445566778899aabbccddeeff"), key);
        Assert.Equal(Hex("69c4e0d86a7b0430d8cdb78070b4c55a"), enc);
        Assert.Equal(Hex("00112233445566778899aabbccddeeff"), a.DecryptBytesWithKeyBytes(enc, key));

        // The string forms take decimal bytes joined by spaces and must give exactly the bytes of
        // the array form.
        string skey = string.Join(" ", key);
        byte[] senc = a.EncryptBytesWithKeyStrings(string.Join(" ", Hex("00112233445566778899aabbccddeeff")), skey);
        Assert.Equal(enc, senc);
        Assert.Equal(Hex("00112233445566778899aabbccddeeff"), a.DecryptBytesWithKeyStrings(string.Join(" ", senc), skey));
    }
}
