using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;

namespace VelviTro.WMSync
{
	/// <summary>
	/// Decryption of protected UPF files.
	/// </summary>
	internal class CryptoCore
	{
		private const int PRIVATE_KEY_MAGIC_OFFSET=8;
		private const int PUBLIC_KEY_MAGIC_OFFSET=20;
		private const int EXPONENT_SIZE=4;

		public CryptoCore()
		{
		}
		/// <summary>
		/// Decrypts a UPF file and returns binary stream
		/// </summary>
		/// <param name="inputStream">encrypted stream</param>
		/// <returns>returns a stream containing the decrypted data</returns>
		public static MemoryStream DecryptUPFFile(Stream inputStream)
		{
			// Stream layout: an obscured flag, a UInt16 header length, the header, an 8-byte mask
			// only when the flag is set, then DES ciphertext to the end of the stream.
			BinaryReader bReader=new BinaryReader(inputStream);
			System.Security.Cryptography.DESCryptoServiceProvider cipher = new System.Security.Cryptography.DESCryptoServiceProvider();

			// Read stream header
			bool fObscured=bReader.ReadBoolean();
			int cbIV=bReader.ReadUInt16();
			byte[] keyIV=new byte[cbIV];
			bReader.Read(keyIV, 0, cbIV);

			int useObscure;
			if(fObscured)
				useObscure=0;
			else
				useObscure=1;

			if(useObscure==0)
			{
				// header is obscured - unobscure it using the following 8 bytes
				byte[] obscure=new byte[8];
				bReader.Read(obscure, 0, 8);
				
				// The 8-byte mask repeats over the header, so for example header byte 9 is XORed
				// with mask byte 1.
				for(int i=0; i<cbIV; i++)
					keyIV[i]=(byte)(keyIV[i]^obscure[i%8]);
			}

			// Decrypt key
			System.IO.MemoryStream mstrDecryptKey=new System.IO.MemoryStream(keyIV, false);
			System.IO.BinaryReader rderDecryptKey=new System.IO.BinaryReader(mstrDecryptKey);

			// The header holds a skipped string, a compressed flag, the IV length and IV, a
			// key-included flag, the key length, the key only when included, and a signature
			// prefixed by its length.
			rderDecryptKey.ReadString();
			bool fCompressed=rderDecryptKey.ReadBoolean();
			int cbIVReal=rderDecryptKey.ReadByte();
			byte[] rgbIV=new byte[cbIVReal];

			// read the IV
			rderDecryptKey.Read(rgbIV, 0, cbIVReal);
			// set the IV
			cipher.IV=rgbIV;

			bool fKeyIncluded=rderDecryptKey.ReadBoolean();
			// cbKey is read even when no key follows, because it also sets the length of the
			// derived key.
			int cbKey=rderDecryptKey.ReadByte();
			byte[] keyBytes=new byte[cbKey];

			// read the key
			if(fKeyIncluded)
				rderDecryptKey.Read(keyBytes, 0, cbKey);

			RSACryptoServiceProvider rsa=null;

			// read the signature
			int encSigSiz=rderDecryptKey.ReadInt32();
			byte[] encSigKey=new byte[encSigSiz];
			rderDecryptKey.Read(encSigKey, 0, encSigSiz);

			// the signature is verified with the assembly's public key, whether the key is part of the file or not
			System.Reflection.Assembly elrovanWMAssembly=System.Reflection.Assembly.GetExecutingAssembly();
			System.Reflection.AssemblyName elrovanWMAssemblyName=elrovanWMAssembly.GetName();
			byte[] publicKeyBlob=elrovanWMAssemblyName.GetPublicKey();

			// 160 bytes is the size getRSAParameters reads as a public key: magic at 20, exponent
			// at 28, and a 128-byte modulus ending at 160.
			if(publicKeyBlob==null || (publicKeyBlob.Length!=160))
			{
				// this WM executable has no public key, which is not allowed for encrypted files.
				throw new InvalidOperationException();
			}

			// the key is not part of the file - derive it from the assembly's public key
			if(!fKeyIncluded)
			{
				// DES accepts only an 8-byte key, so cbKey must be 8 by the time cipher.Key is
				// set.
				System.Buffer.BlockCopy(publicKeyBlob, 12, keyBytes, 0, cbKey);
                keyBytes[5] |= (byte)(1 << 7);
			}

			rsa=new RSACryptoServiceProvider();
			rsa.ImportParameters(getRSAParameters(publicKeyBlob));

			cipher.Key=keyBytes;

			// let DES do its thing
			MemoryStream mstrDecrypted=new MemoryStream();
			// Decryption starts at the base stream's current position, so the header and mask must
			// already have been read.
			using(CryptoStream cso=new CryptoStream(bReader.BaseStream, cipher.CreateDecryptor(), CryptoStreamMode.Read))
			{
				if(fCompressed)
					InflateHelper.CopyStream(cso, mstrDecrypted);
				else
					insecureDecompress(cso, mstrDecrypted);
			}

			// The signature covers the decrypted and decompressed data, so it is checked only
			// after the copy, from position 0.
			if(rsa!=null)
			{
				// set the pos to the beginning and verify the data just decrypted
				mstrDecrypted.Position=0;
				if(!verifyDataSigning(rsa, mstrDecrypted, encSigKey))
				{
					// file did not verify! this is a problem here.
					throw new InvalidOperationException();
				}
			}

			mstrDecrypted.Position=0;
			return mstrDecrypted;
		}
		
		/// <summary>
		/// Returns null for a null or too-short source, and the callers then pass that null to
		/// Array.Reverse, which throws.
		/// </summary>
		private static byte[] copyKeyBitBlock(byte[] srcBlock, int offset, int len)
		{
			if(srcBlock==null)
				return(null);
			
			if(srcBlock.Length<(offset+len))
				return(null);
			
			byte[] retVal=new byte[len];
			Array.Copy(srcBlock, offset, retVal, 0, len);

			return(retVal);
		}

		private static void insecureDecompress(Stream input, Stream output)
		{
			int COMPBUFFSIZE=4096;
			byte[] compBuff=new byte[COMPBUFFSIZE];
			while(true)
			{
				int sizeUnComp=input.Read(compBuff, 0, compBuff.Length);
				if(sizeUnComp <= 0)
					break;

				output.Write(compBuff, 0, sizeUnComp);
			}
		}

        private static byte[] publicDecoder1=new byte[4];
        private static byte[] publicDecoder2=new byte[4];

		/// <summary>
		/// The bytes are set out of index order; in index order they read RSA1 and RSA2.
		/// </summary>
		static CryptoCore()
		{
			publicDecoder1[1]=(byte)'S';
			publicDecoder2[1]=(byte)'S';
			publicDecoder1[3]=(byte)'1';
			publicDecoder2[3]=(byte)'2';
			publicDecoder1[2]=(byte)'A';
			publicDecoder2[2]=(byte)'A';
			publicDecoder1[0]=(byte)'R';
			publicDecoder2[0]=(byte)'R';
		}

		private static RSAParameters getRSAParameters(byte[] keyBlob)
		{
			// a blob of 160 bytes holds a public key only, anything else a private key
			bool fPublic=keyBlob.Length==160;

			// A mismatched magic returns an empty parameter set instead of throwing.
			if(fPublic && !Equals(keyBlob, publicDecoder1, PUBLIC_KEY_MAGIC_OFFSET))
				return new RSAParameters();

			if(!fPublic && !Equals(keyBlob, publicDecoder2, PRIVATE_KEY_MAGIC_OFFSET))
				return new RSAParameters();

			RSAParameters param=new RSAParameters();
            int baseOffset=fPublic ? PUBLIC_KEY_MAGIC_OFFSET : PRIVATE_KEY_MAGIC_OFFSET;
			// This skips the 4 magic bytes and a 4-byte field, so the exponent starts at 28 for a
			// public key and at 16 for a private key.
			baseOffset+=8;

            int recordSize = EXPONENT_SIZE;
            param.Exponent = copyKeyBitBlock(keyBlob, baseOffset, recordSize);
			// RSAParameters expects big-endian integers, so each field is reversed after copying.
			Array.Reverse(param.Exponent);

			baseOffset+=recordSize;
            recordSize = 128;
            param.Modulus = copyKeyBitBlock(keyBlob, baseOffset, recordSize);
            Array.Reverse(param.Modulus);

			if(fPublic)
				return param;

			// The private layout from byte 148 is P, Q, DP, DQ and InverseQ at 64 bytes each, then
			// a 128-byte D, ending at byte 596.
			baseOffset+=recordSize;
			recordSize=64;
			param.P=copyKeyBitBlock(keyBlob, baseOffset, recordSize);
			Array.Reverse(param.P);

			baseOffset+=recordSize;
			recordSize=64;
			param.Q=copyKeyBitBlock(keyBlob, baseOffset, recordSize);
			Array.Reverse(param.Q);

			baseOffset+=recordSize;
			recordSize=64;
			param.DP=copyKeyBitBlock(keyBlob, baseOffset, recordSize);
			Array.Reverse(param.DP);

			baseOffset+=recordSize;
			recordSize=64;
			param.DQ=copyKeyBitBlock(keyBlob, baseOffset, recordSize);
			Array.Reverse(param.DQ);

			baseOffset+=recordSize;
			recordSize=64;
			param.InverseQ=copyKeyBitBlock(keyBlob, baseOffset, recordSize);
			Array.Reverse(param.InverseQ);

			baseOffset+=recordSize;
			recordSize=128;
			param.D=copyKeyBitBlock(keyBlob, baseOffset, recordSize);
			Array.Reverse(param.D);

			return param;
		}

		private static bool verifyDataSigning(RSACryptoServiceProvider key, Stream stream, byte[] theData)
		{	
			SHA1CryptoServiceProvider sha1Crypt=new SHA1CryptoServiceProvider();
			byte[] hashVal=sha1Crypt.ComputeHash(stream);

			char[] c2=new char[1];
			c2[0]='S';

			String hashName=new String(c2);
			hashName+='A';
			hashName+='H';
			hashName+='1';

			// The hash name is assembled as SHA1, and the hash covers the stream from its current
			// position to the end.
			return key.VerifyHash(hashVal, CryptoConfig.MapNameToOID(hashName), theData);
		}

		/// <summary>
		/// keyBlob must extend to offset plus magicKey.Length bytes, or the indexing throws.
		/// </summary>
		private static bool Equals(byte[] keyBlob, byte[] magicKey, int offset)
		{
			for(int index=0; index< magicKey.Length; index++)
			{
				if((keyBlob[index+offset])!=magicKey[index])
					return false;
			}

			return true;
		}
	}
}
