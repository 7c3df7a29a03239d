/*
 * Validates a license blob by checking an RSA signature over its body. On the first call, Validate
 * reads an embedded resource, decrypts it with a CBC cipher, and splits the plaintext into
 * length-prefixed segments that become the cached key in Shared; later calls reuse that cache.
 * Each license is split into signature and body, and VerifySignature checks them using only the
 * modulus and exponent. Any exception ends in false rather than propagating.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using App.Metadata;

namespace Licensing
{
	internal partial class ResourceLicenseProvider : LicenseProvider
	{
		internal partial class LicenseLoader
		{
			/// <summary>
			/// Filled lazily by the first Validate call and kept for later calls; while it stays
			/// null, VerifySignature rejects every license.
			/// </summary>
			internal static ValidationState Shared;

			static readonly byte[] ResourceKey = new byte[32]; // placeholder
			static readonly byte[] ResourceIv = new byte[16]; // placeholder

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool Validate(byte[] licenseData)
			{
				try
				{
					try
					{
						// Load errors are swallowed here so that the licenseData check and
						// verification still run; a missing key then ends in false.
						if (Shared == null)
						{
							BinaryReader resourceReader = new BinaryReader(Type.GetTypeFromHandle(MetadataResolver.GetTypeHandle(33554438)).Assembly.GetManifestResourceStream(RuntimeServices.Instance.GetString(6702)));
							resourceReader.BaseStream.Position = 0L;
							byte[] encrypted = resourceReader.ReadBytes((int)resourceReader.BaseStream.Length);
							SymmetricAlgorithm cipher = RuntimeServices.Instance.CreateSymmetricAlgorithm();
							cipher.Mode = CipherMode.CBC;
							ICryptoTransform decryptor = cipher.CreateDecryptor(ResourceKey, ResourceIv);
							MemoryStream plainStream = new MemoryStream();
							CryptoStream cryptoStream = new CryptoStream(plainStream, decryptor, CryptoStreamMode.Write);
							cryptoStream.Write(encrypted, 0, encrypted.Length);
							// The final block must be flushed before ToArray, or the last block
							// would be missing from decrypted.
							cryptoStream.FlushFinalBlock();
							byte[] decrypted = plainStream.ToArray();
							plainStream.Close();
							cryptoStream.Close();
							resourceReader.Close();

							Shared = new ValidationState(1024);
							int offset = 0;
							Shared.Modulus = new ByteSource(ReadSegment(ref offset, decrypted));
							Shared.Exponent = new ByteSource(ReadSegment(ref offset, decrypted));
							// Segments beyond the modulus and exponent are read only if more than
							// one byte remains; verification uses just the first two.
							if (offset < decrypted.Length - 1)
							{
								Shared.P = new ByteSource(ReadSegment(ref offset, decrypted));
								Shared.Q = new ByteSource(ReadSegment(ref offset, decrypted));
								Shared.DP = new ByteSource(ReadSegment(ref offset, decrypted));
								Shared.DQ = new ByteSource(ReadSegment(ref offset, decrypted));
								Shared.InverseQ = new ByteSource(ReadSegment(ref offset, decrypted));
								Shared.D = new ByteSource(ReadSegment(ref offset, decrypted));
							}
						}
					}
					catch
					{
					}
					if (licenseData == null) return false;
					MemoryStream licenseStream = new MemoryStream(licenseData);
					BinaryReader licenseReader = new BinaryReader(licenseStream);
					licenseStream.Position = 0L;
					// Layout is an Int32 signature length, the signature, then the body. For a
					// 100-byte blob whose prefix is 64, the body is 100 - 4 - 64 = 32 bytes.
					byte[] signature = licenseReader.ReadBytes(licenseReader.ReadInt32());
					byte[] body = licenseReader.ReadBytes((int)(licenseStream.Length - 4L - signature.Length));
					licenseReader.Close();
					if (ResourceLicenseProvider.VerifySignature(Shared, body, signature)) return true;
					return false;
				}
				catch
				{
					return false;
				}
			}

			// Reads one segment of the key bundle, an Int32 length and then that many bytes, and
			// moves offset past it.
			internal static byte[] ReadSegment(ref int offset, byte[] data)
			{
				// Example: a segment starting 03 00 00 00 (little-endian on common platforms)
				// copies the next 3 bytes and advances offset by 7.
				int length = BitConverter.ToInt32(data, offset);
				byte[] segment = new byte[length];
				Array.Copy(data, offset + 4, segment, 0, length);
				offset += 4 + length;
				return segment;
			}
		}

		internal class ValidationState
		{
			internal readonly int KeySize;
			internal ByteSource Modulus, Exponent, P, Q, DP, DQ, InverseQ, D;

			internal ValidationState(int keySize) { KeySize = keySize; }
		}

		internal class ByteSource
		{
			/// <summary>
			/// The constructor stores the given array itself, not a copy.
			/// </summary>
			internal readonly byte[] Bytes;

			internal ByteSource(byte[] bytes) { Bytes = bytes; }
		}

		// RSA (PKCS#1 v1.5, SHA-1) check of body against the public key in the state.
		internal static bool VerifySignature(ValidationState key, byte[] body, byte[] signature)
		{
			if (key == null) return false;
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				// Only public parameters are imported, so this instance can verify but not sign.
				RSAParameters parameters = new RSAParameters();
				parameters.Modulus = key.Modulus.Bytes;
				parameters.Exponent = key.Exponent.Bytes;
				rsa.ImportParameters(parameters);
				return rsa.VerifyData(body, "SHA1", signature);
			}
		}
	}
}
