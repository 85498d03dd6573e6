/*
 * Keeps an int in two independent copies so that a change to one can be detected and undone. Store
 * XORs the value, shifted by k_shift and packed with a random tag, against a fresh random 64-bit
 * mask. It also Rijndael-encrypts the value with a per-process key and IV. Retrieve unmasks the
 * first copy and Decrypt decrypts the second; Valid compares them, and Fix and CheckAndFix rewrite
 * both from the encrypted copy.
 */
using System;
using System.Security.Cryptography;

public class ZalnoviaCheckedInt
{
	// ========================================================================
	// Member Variables
	// ------------------------------------------------------------------------

	const int k_shift = 13;
	private static RijndaelManaged ms_enc = new RijndaelManaged();
	private static Random ms_rnd = new Random();
	byte[] m_bytes;
	ulong m_val;
	byte[] m_temp;
	ulong m_obf;

	// ========================================================================
	// Constructor / Destructor
	// ------------------------------------------------------------------------

	static ZalnoviaCheckedInt() {
		ms_enc.GenerateIV();
		ms_enc.GenerateKey();
	}

	public ZalnoviaCheckedInt(int v = 0) {
		m_bytes = new byte[16];
		m_temp = new byte[8];
		Store(v);
	}

	// ========================================================================
	// Public Members
	// ------------------------------------------------------------------------	

	public int Value {
		get { return Retrieve(); }
		// Skips Store when the value is unchanged, so the mask, tag and ciphertext stay as they
		// are.
		set { if (Retrieve() != value) Store(value); }
	}

	public bool Valid {
		get { return Decrypt() == Retrieve(); }
	}

	public void Fix() {
		Store(Decrypt());
	}

	/// <summary>
	/// Returns false when the copies disagreed, after restoring both from the encrypted one.
	/// </summary>
	public bool CheckAndFix() {
		bool valid = true;
		int decrypt = Decrypt();
		if (decrypt != Retrieve()) {
			Store(decrypt);
			valid = false;
		}
		return valid;
	}
   
	// ========================================================================
	// Private Methods
	// ------------------------------------------------------------------------

	private void Store(int v) {
		// Store value
		Encrypt(v);

		// Generate tag
		uint tag = (uint)ms_rnd.Next();
		while (tag == 0)
			tag = (uint)ms_rnd.Next();

		// Store value
		uint tagmask = uint.MaxValue >> (32 - k_shift);
		ms_rnd.NextBytes(m_temp);
		ulong val_lo = (tag & tagmask);
		ulong val_hi = ((ulong)(tag & ~tagmask) << (64 - 32 + k_shift));

		// Store obfuscation
		m_obf = BitConverter.ToUInt64(m_temp, 0);

		// Calculate Value
		m_val = (((ulong)v << k_shift) | val_lo | val_hi);
		m_val ^= m_obf;
	}

	private int Retrieve() {
		return (int)((m_val ^ m_obf) >> k_shift);
	}

	private void Encrypt(int v) {
		m_bytes[12] = (byte)(v & 0xFF);
		m_bytes[13] = (byte)((v >> 8) & 0xFF);
		m_bytes[14] = (byte)((v >> 16) & 0xFF);
		m_bytes[15] = (byte)((v >> 24) & 0xFF);
		ICryptoTransform t = ms_enc.CreateEncryptor();
		// The 4 input bytes pad to one 16-byte block, which replaces m_bytes; later calls write
		// into that buffer's last four bytes before encrypting them.
		m_bytes = t.TransformFinalBlock(m_bytes, 12, 4);
	}

	private int Decrypt() {
		ICryptoTransform t = ms_enc.CreateDecryptor();
		byte[] b = t.TransformFinalBlock(m_bytes, 0, 16);
		// Rebuilds the int little-endian, the byte order Encrypt wrote.
		return ((b[3] << 24) | (b[2] << 16) | (b[1] << 8) | b[0]);
	}
}
