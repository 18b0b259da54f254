/*
 * Wraps BouncyCastle elliptic-curve Diffie-Hellman and a few byte ciphers for callers that
 * exchange bytes as space-separated decimal strings. GenerateKeyPair must run first. It stores the
 * key pair that the public-coordinate getters read. GenerateSecret combines that key pair with a
 * peer's coordinates to fill MySecret and the 16-byte MyPassword. The getters produce the same
 * decimal string format that GenerateSecret and the string-based AES methods parse back, while
 * ecdh_test runs a self-contained agreement between two fresh P-192 key pairs into Test1 and
 * Test2.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X9;


namespace IPControlDLL
{
    // klases sukurimas
    public class IPControlDLLClass
    {
        /// <summary>
        /// Set only by GenerateKeyPair; the methods that read it throw NullReferenceException until
        /// then.
        /// </summary>
        AsymmetricCipherKeyPair MyKeypair;
        /// <summary>
        /// Filled by GenerateSecret with 16 bytes of MySecret starting at offset 2; all zero until
        /// then.
        /// </summary>
        public byte[] MyPassword = new byte[16];
        /// <summary>
        /// Null until GenerateSecret runs, so GetMySecret throws before that.
        /// </summary>
        public byte[] MySecret;

        /// <summary>
        /// Results of the two sides of ecdh_test; both null until it runs.
        /// </summary>
        public byte[] Test1, Test2;

        /// <summary>
        /// CurveType is looked up among the NIST named curves (for example "P-256"), and an unknown
        /// name yields null, which fails when its fields are read. CryptoName picks the
        /// BouncyCastle generator, such as "ECDH". Calling again replaces the key pair, so a secret
        /// derived earlier no longer matches the new public coordinates.
        /// </summary>
        public void GenerateKeyPair(string CurveType, string CryptoName)
        {
            // pasirenkame kreiva
            X9ECParameters kreivs = NistNamedCurves.GetByName(CurveType);
            // parametrai
            ECDomainParameters dmParameterai = new ECDomainParameters(
                kreivs.Curve,
                kreivs.G,
                kreivs.N,
                kreivs.H,
                kreivs.GetSeed());

            IAsymmetricCipherKeyPairGenerator kpg = GeneratorUtilities.GetKeyPairGenerator(CryptoName);

            kpg.Init(new ECKeyGenerationParameters(dmParameterai, new SecureRandom()));
            MyKeypair = kpg.GenerateKeyPair();
        }

        public string GetMySecret()
        {
            // Renders each byte as an unsigned decimal number separated by single spaces, e.g. {2,
            // 255} becomes "2 255". GenerateSecret and the *WithKeyStrings methods parse this same
            // format.
            return String.Join(" ", (from c in MySecret
                                     select c.ToString()).ToArray());
        }

        public string GetTest1()
        {
            return String.Join(" ", (from c in Test1
                                     select c.ToString()).ToArray());
        }

        public string GetTest2()
        {
            return String.Join(" ", (from c in Test2
                                     select c.ToString()).ToArray());
        }

        public string GetMyPassword()
        {
            return String.Join(" ", (from c in MyPassword
                                     select c.ToString()).ToArray());
        }

        public byte[] GetPublicXBytes()
        {
            byte[] Public_x_bytes;
            // GetEncoded gives the coordinate as a fixed-length big-endian field element. When
            // that length is odd, the first byte is dropped, e.g. 33 bytes become the last 32,
            // while even lengths such as 24 or 32 pass through unchanged.
            if ((((ECPublicKeyParameters)MyKeypair.Public).Q.X.GetEncoded().Length % 2) > 0)
            {
                Public_x_bytes =
                new byte[((ECPublicKeyParameters)MyKeypair.Public).Q.X.GetEncoded().Length - 1];
                Array.Copy(((ECPublicKeyParameters)MyKeypair.Public).Q.X.GetEncoded(), 1, Public_x_bytes, 0,
                    Public_x_bytes.Length);
            }
            else
            {
                Public_x_bytes = ((ECPublicKeyParameters)MyKeypair.Public).Q.X.GetEncoded();

            }
            return Public_x_bytes;
        }

        public byte[] GetPublicYBytes()
        {
            byte[] Public_y_bytes;
            // Same odd-length trimming as GetPublicXBytes, applied to the Y coordinate.
            if ((((ECPublicKeyParameters)MyKeypair.Public).Q.Y.GetEncoded().Length % 2) > 0)
            {
                Public_y_bytes =
                new byte[((ECPublicKeyParameters)MyKeypair.Public).Q.Y.GetEncoded().Length - 1];
                Array.Copy(((ECPublicKeyParameters)MyKeypair.Public).Q.Y.GetEncoded(), 1, Public_y_bytes, 0,
                    Public_y_bytes.Length);
            }
            else
            {
                Public_y_bytes = ((ECPublicKeyParameters)MyKeypair.Public).Q.Y.GetEncoded();

            }
            return Public_y_bytes;
        }

        /// <summary>
        /// String form of GetPublicXBytes; it repeats the odd-length trimming before joining the
        /// bytes with spaces.
        /// </summary>
        public string GetPublicXString()
        {
            byte[] Public_x_bytes;

            if ((((ECPublicKeyParameters)MyKeypair.Public).Q.X.GetEncoded().Length % 2) > 0)
            {
                Public_x_bytes =
                new byte[((ECPublicKeyParameters)MyKeypair.Public).Q.X.GetEncoded().Length - 1];
                Array.Copy(((ECPublicKeyParameters)MyKeypair.Public).Q.X.GetEncoded(), 1, Public_x_bytes, 0,
                            Public_x_bytes.Length);
                return String.Join(" ", (from c in Public_x_bytes
                                         select c.ToString()).ToArray());
            }
            else
            {
                Public_x_bytes = ((ECPublicKeyParameters)MyKeypair.Public).Q.X.GetEncoded();
                return String.Join(" ", (from c in Public_x_bytes
                                         select c.ToString()).ToArray());


            }
        }

        /// <summary>
        /// String form of GetPublicYBytes, with the same trimming and joining as GetPublicXString.
        /// </summary>
        public string GetPublicYString()
        {
            byte[] Public_y_bytes;

            if ((((ECPublicKeyParameters)MyKeypair.Public).Q.Y.GetEncoded().Length % 2) > 0)
            {
                Public_y_bytes =
                new byte[((ECPublicKeyParameters)MyKeypair.Public).Q.Y.GetEncoded().Length - 1];
                Array.Copy(((ECPublicKeyParameters)MyKeypair.Public).Q.Y.GetEncoded(), 1, Public_y_bytes, 0,
                            Public_y_bytes.Length);
                return String.Join(" ", (from c in Public_y_bytes
                                         select c.ToString()).ToArray());
            }
            else
            {
                Public_y_bytes = ((ECPublicKeyParameters)MyKeypair.Public).Q.Y.GetEncoded();
                return String.Join(" ", (from c in Public_y_bytes
                                         select c.ToString()).ToArray());

            }
        }

        /// <summary>
        /// osxstring and osystring are the peer's X and Y coordinates as space-separated decimal
        /// bytes, as produced by GetPublicXString and GetPublicYString. A token outside 0 to 255,
        /// or a doubled space, makes byte.Parse throw.
        /// </summary>
        public void GenerateSecret(string osxstring, string osystring)
        {
            byte[] temp_point;
            byte[] osx_bytes = null;
            byte[] osy_bytes = null;

            string[] osx = osxstring.Split(' ');
            string[] osy = osystring.Split(' ');

            Array.Resize(ref osx_bytes, osx.Length);
            for (int i = 0; i < osx.Length; i++)
            {
                osx_bytes[i] = byte.Parse(osx[i]);
            }


            Array.Resize(ref osy_bytes, osy.Length);
            for (int i = 0; i < osy.Length; i++)
            {
                osy_bytes[i] = byte.Parse(osy[i]);
            }

            // kreive ir parametrai - savo rakto
            ECDomainParameters dmParameterai = ((ECPublicKeyParameters)MyKeypair.Public).Parameters;

            // The cast requires the own key's curve to be a prime-field curve. The coordinate
            // bytes are read as unsigned big-endian integers (sign flag 1), so a first byte of 128
            // or more is not taken as negative.
            Org.BouncyCastle.Math.EC.FpCurve curve = (Org.BouncyCastle.Math.EC.FpCurve)dmParameterai.Curve;
            Org.BouncyCastle.Math.EC.ECFieldElement Px = new Org.BouncyCastle.Math.EC.FpFieldElement(curve.Q, new BigInteger(1, osx_bytes));
            Org.BouncyCastle.Math.EC.ECFieldElement Py = new Org.BouncyCastle.Math.EC.FpFieldElement(curve.Q, new BigInteger(1, osy_bytes));

            // tikriname, ar taskas yra ant kreives: y^2 = x^3 + a*x + b
            Org.BouncyCastle.Math.EC.ECFieldElement rhs = Px.Square().Multiply(Px).Add(curve.A.Multiply(Px)).Add(curve.B);
            // Rejects, with ArgumentException, a point whose coordinates do not satisfy the curve
            // equation, before it reaches the agreement.
            if (!Py.Square().Equals(rhs))
            {
                throw new ArgumentException("Public point is not on the curve");
            }

            // The peer key reuses the domain parameters of the own key pair, so both sides must
            // have generated keys on the same curve.
            Org.BouncyCastle.Math.EC.ECPoint peerPoint = new Org.BouncyCastle.Math.EC.FpPoint(dmParameterai.Curve, Px, Py);
            ECPublicKeyParameters peerKey = new ECPublicKeyParameters("ECDH", peerPoint,
                dmParameterai);

            IBasicAgreement aKeyAgree = AgreementUtilities.GetBasicAgreement("ECDH");
            aKeyAgree.Init(MyKeypair.Private);
            // The agreement value is the X coordinate of the shared point. AsUnsignedByteArray
            // left-pads it with zeros to the field size in bytes, e.g. 24 for P-192, so small
            // values keep a fixed length.
            temp_point = Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(aKeyAgree.GetFieldSize(), aKeyAgree.CalculateAgreement(peerKey));

            // Same odd-length rule as the public-key getters: an odd-length result loses its first
            // byte.
            if (temp_point.Length % 2 > 0)
            {
                MySecret = new byte[temp_point.Length - 1];
                Array.Copy(temp_point, 1, MySecret, 0, MySecret.Length);
            }
            else
            {
                MySecret = new byte[temp_point.Length];
                Array.Copy(temp_point, MySecret, MySecret.Length);
            }

            // Takes bytes 2 through 17 of the secret as the password, so MySecret needs at least
            // 18 bytes or Array.Copy throws; P-192 gives 24.
            Array.Copy(MySecret, 2, MyPassword, 0, 16);
        }

        /// <summary>
        /// Self-check on P-192 that needs no prior key pair and leaves MyKeypair alone. Two local
        /// key pairs agree with each other, and the results go to Test1 and Test2, which should
        /// compare equal through GetTest1 and GetTest2.
        /// </summary>
        public void ecdh_test()
        {
            // pasirenkame kreiva
            X9ECParameters kreivs = NistNamedCurves.GetByName("P-192");
            // parametrai
            ECDomainParameters dmParameterai = new ECDomainParameters(
                kreivs.Curve,
                kreivs.G,
                kreivs.N,
                kreivs.H,
                kreivs.GetSeed());

            IAsymmetricCipherKeyPairGenerator kpg = GeneratorUtilities.GetKeyPairGenerator("ECDH");
            kpg.Init(new ECKeyGenerationParameters(dmParameterai, new SecureRandom()));

            // raktu grupes sukurimas
            AsymmetricCipherKeyPair keyPair1 = kpg.GenerateKeyPair();
            // ToByteArray gives a signed two's-complement encoding that may carry an extra leading
            // zero byte. This is why the point below is rebuilt with the signed BigInteger
            // constructor.
            byte[] Public1_x_bytes = ((ECPublicKeyParameters)keyPair1.Public).Q.X.ToBigInteger().ToByteArray();
            byte[] Public1_y_bytes = ((ECPublicKeyParameters)keyPair1.Public).Q.Y.ToBigInteger().ToByteArray();

            AsymmetricCipherKeyPair keyPair2 = kpg.GenerateKeyPair();
            byte[] Public2_x_bytes = ((ECPublicKeyParameters)keyPair2.Public).Q.X.ToBigInteger().ToByteArray();
            byte[] Public2_y_bytes = ((ECPublicKeyParameters)keyPair2.Public).Q.Y.ToBigInteger().ToByteArray();

            Org.BouncyCastle.Math.EC.FpCurve curve = (Org.BouncyCastle.Math.EC.FpCurve)dmParameterai.Curve;
            // Rebuilds keyPair2's public point from its round-tripped bytes, assembled the same
            // way as the peer point in GenerateSecret.
            Org.BouncyCastle.Math.EC.ECFieldElement Px = new Org.BouncyCastle.Math.EC.FpFieldElement(curve.Q, new BigInteger(Public2_x_bytes));
            Org.BouncyCastle.Math.EC.ECFieldElement Py = new Org.BouncyCastle.Math.EC.FpFieldElement(curve.Q, new BigInteger(Public2_y_bytes));
            Org.BouncyCastle.Math.EC.ECPoint peerPoint = new Org.BouncyCastle.Math.EC.FpPoint(kreivs.Curve, Px, Py);
            // Binds the rebuilt key to the secp192r1 identifier, the SEC name of the curve NIST
            // calls P-192.
            ECPublicKeyParameters peerKey = new ECPublicKeyParameters("ECDH", peerPoint,
                SecObjectIdentifiers.SecP192r1);

            IBasicAgreement aKeyAgree1 = AgreementUtilities.GetBasicAgreement("ECDH");
            aKeyAgree1.Init(keyPair1.Private);
            // Side one: keyPair1's private key with the rebuilt peer point.
            Test1 = aKeyAgree1.CalculateAgreement(peerKey).ToByteArray();

            IBasicAgreement aKeyAgree2 = AgreementUtilities.GetBasicAgreement("ECDH");
            aKeyAgree2.Init(keyPair2.Private);
            // Side two uses keyPair1's public key directly. Both results are signed encodings, so
            // their length can differ from the padded output of GenerateSecret.
            Test2 = aKeyAgree2.CalculateAgreement(keyPair1.Public).ToByteArray();
        }

        /// <summary>
        /// Encrypts Data in place, treating it as one big-endian bit string with Data[0] first.
        /// Raktas needs at least 8 bytes, since only indexes 0 to 7 are read. An empty Data is left
        /// unchanged.
        /// </summary>
        public void Koduoti(ref byte[] Data, byte[] Raktas)
        {
            int LengthData = Data.Length;
            int b, c;
            byte a;

            // One round per bit of Data, e.g. 32 rounds for 4 bytes. Each round rotates the whole
            // buffer right by one bit, so the rotations add up to a full turn and only the XORs
            // alter the final value.
            for (b = 1; b <= LengthData * 8; b++)
            {
                // The low three bits of the last byte choose this round's key byte, so the key
                // stream depends on the data itself.
                a = Raktas[Data[LengthData - 1] & 0x07];

                // Every byte except the last is XORed, leaving the selector byte unchanged for the
                // rotation.
                for (c = 0; c < LengthData - 1; c++)
                    Data[c] = (byte)(Data[c] ^ a);

                // Saves the bit that falls off the end so it wraps around to the top of Data[0].
                a = (byte)(Data[LengthData - 1] & 0x01);

                // Walks from the end, so each byte takes the low bit of its left neighbour before
                // that neighbour is shifted.
                for (c = LengthData - 1; c > 0; c--)
                {
                    Data[c] = (byte)(Data[c] >> 1);
                    Data[c] |= (byte)(Data[c - 1] << 7);
                }

                Data[0] = (byte)((Data[0] >> 1) | (a << 7));
            }
        }

        /// <summary>
        /// pin is parsed as hexadecimal and bi as a decimal UInt32; input outside those forms makes
        /// Convert throw.
        /// </summary>
        public UInt32 EncryptedPIN_UINT32(string pin, string bi)
        {
            int b;
            UInt32 pin32;
            byte[] password, pin_bytes, bi32, enc_pin_bytes;

            password = new byte[8];
            // BitConverter uses machine byte order, and the same four bytes fill both halves of
            // the 8-byte key that Koduoti indexes.
            bi32 = BitConverter.GetBytes(Convert.ToUInt32(bi));

            Array.Copy(bi32, 0, password, 0, 4);
            Array.Copy(bi32, 0, password, 4, 4);

            pin32 = Convert.ToUInt32(pin, 16);

            // Pads the PIN to 8 hex digits by appending F nibbles, e.g. "1234" becomes 0x1234FFFF.
            b = 8 - pin.Length;
            while (b-- != 0)
            {
                pin32 <<= 4;
                pin32 |= 0x0F;
            }

            pin_bytes = BitConverter.GetBytes(pin32);
            // On a little-endian machine this reverse puts the most significant byte first,
            // matching Koduoti's bit order, e.g. 0x1234FFFF becomes 12 34 FF FF.
            Array.Reverse(pin_bytes);
            // enc_pin_bytes and pin_bytes are the same array, so Koduoti changes both.
            enc_pin_bytes = pin_bytes;
            Koduoti(ref enc_pin_bytes, password);
            // Reversing back lets ToUInt32 read the result with Data[0] as its most significant
            // byte.
            Array.Reverse(enc_pin_bytes);
            return BitConverter.ToUInt32(enc_pin_bytes, 0);
        }

        public string EncryptedPIN(string pin, string bi)
        {
            uint coded_pin = EncryptedPIN_UINT32(pin, bi);
            // Formats the value as exactly eight uppercase hex digits, keeping leading zeros.
            return coded_pin.ToString("X8");
        }

        //   PIN encryption
        public byte[] EncryptedPINbytes(string pin, string bi)
        {
            uint coded_pin = EncryptedPIN_UINT32(pin, bi);
            // Splits the value most significant byte first, independent of machine byte order.
            return new byte[4] { (byte)(coded_pin >> 24), (byte)(coded_pin >> 16), (byte)(coded_pin >> 8), (byte)coded_pin };
        }

        public byte[] EncryptBytesWithKeyBytes(byte[] state, byte[] key)
        {
            // The returned array is whatever aes_encrypt leaves in state, which it receives by
            // reference.
            MyAes128 Aes_ecrypt = new MyAes128();
            Aes_ecrypt.aes_encrypt(ref state, key);

            return state;
        }

        public byte[] DecryptBytesWithKeyBytes(byte[] state, byte[] key)
        {
            // Mirror of EncryptBytesWithKeyBytes using aes_decrypt.
            MyAes128 Aes_ecrypt = new MyAes128();
            Aes_ecrypt.aes_decrypt(ref state, key);

            return state;
        }

        /// <summary>
        /// info and pass are space-separated decimal bytes, like those from the Get*String methods.
        /// Their lengths are not checked here and reach MyAes128 as parsed.
        /// </summary>
        public byte[] EncryptBytesWithKeyStrings(string info, string pass)
        {
            byte[] state = null;
            byte[] key = null;

            string[] info_strings = info.Split(' ');
            string[] pass_strings = pass.Split(' ');

            Array.Resize(ref state, info_strings.Length);
            for (int i = 0; i < info_strings.Length; i++)
            {
                state[i] = byte.Parse(info_strings[i]);
            }

            Array.Resize(ref key, pass_strings.Length);
            for (int i = 0; i < pass_strings.Length; i++)
            {
                key[i] = byte.Parse(pass_strings[i]);
            }

            MyAes128 Aes_ecrypt = new MyAes128();
            Aes_ecrypt.aes_encrypt(ref state, key);

            return state;
        }

        public byte[] DecryptBytesWithKeyStrings(string info, string pass)
        {
            // Same parsing as EncryptBytesWithKeyStrings, followed by aes_decrypt.
            byte[] state = null;
            byte[] key = null;

            string[] info_strings = info.Split(' ');
            string[] pass_strings = pass.Split(' ');

            Array.Resize(ref state, info_strings.Length);
            for (int i = 0; i < info_strings.Length; i++)
            {
                state[i] = byte.Parse(info_strings[i]);
            }

            Array.Resize(ref key, pass_strings.Length);
            for (int i = 0; i < pass_strings.Length; i++)
            {
                key[i] = byte.Parse(pass_strings[i]);
            }

            MyAes128 Aes_ecrypt = new MyAes128();
            Aes_ecrypt.aes_decrypt(ref state, key);

            return state;
        }
    }
}
