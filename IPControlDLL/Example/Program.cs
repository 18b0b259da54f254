using System;
using IPControlDLL;

// A caller of the library: two sides agree on a password, then one PIN and one AES block.
class Program
{
    static void Main()
    {
        IPControlDLLClass a = new IPControlDLLClass(), b = new IPControlDLLClass();
        a.GenerateKeyPair("P-192", "ECDH");
        b.GenerateKeyPair("P-192", "ECDH");
        // The public coordinates travel without a sign byte; the receiver puts a zero in front,
        // as the loader does with the module's key.
        a.GenerateSecret("0 " + b.GetPublicXString(), "0 " + b.GetPublicYString());
        b.GenerateSecret("0 " + a.GetPublicXString(), "0 " + a.GetPublicYString());
        Console.WriteLine("A password: " + a.GetMyPassword());
        Console.WriteLine("B password: " + b.GetMyPassword());

        Console.WriteLine("PIN 1234, BI 1000001: " + a.EncryptedPIN("1234", "1000001"));

        string text = "0 17 34 51 68 85 102 119 136 153 170 187 204 221 238 255";
        byte[] enc = a.EncryptBytesWithKeyStrings(text, a.GetMyPassword());
        byte[] dec = b.DecryptBytesWithKeyStrings(string.Join(" ", enc), b.GetMyPassword());
        Console.WriteLine("AES: " + BitConverter.ToString(enc) + " -> " + string.Join(" ", dec));
    }
}
