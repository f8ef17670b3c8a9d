/*
 * Keeps an int in memory only as its value mixed with a random key, so the licence sums are not
 * lying in plain sight while the program runs.
 */
using System.Security.Cryptography;

namespace Common.License
{
	public class ObfuscatedInt
	{
		private readonly int _key = RandomNumberGenerator.GetInt32(int.MaxValue);
		private readonly int _value;

		public ObfuscatedInt(int value)
		{
			_value = value ^ _key;
		}

		public int GetDeobfuscatedValue()
		{
			return _value ^ _key;
		}
	}
}
