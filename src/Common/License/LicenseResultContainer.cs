/*
 * Holds the outcome of the licence checks for the whole process. Each flag keeps a random
 * CompareValue and a ResultValue: a flag set true has both equal, any other flag has ResultValue
 * below CompareValue, so MainWindow's sums of CompareValue - ResultValue are zero only when every
 * flag it counts was set true.
 */
using System.Security.Cryptography;

namespace Common.License
{
	public class LicenseResultContainer
	{
		public static LicenseResultContainer Instance { get; } = new LicenseResultContainer();

		public LicenseFlag IsLicenseValid { get; } = new LicenseFlag();
		public LicenseFlag IsLicenseCheckedInApp { get; } = new LicenseFlag();
		public LicenseFlag IsLicenseCheckedInMainWindow { get; } = new LicenseFlag();
		public LicenseFlag CanStart { get; } = new LicenseFlag();

		public class LicenseFlag
		{
			public int CompareValue { get; } = RandomNumberGenerator.GetInt32(1, 1 << 20);
			public int ResultValue { get; private set; }

			public void InitializeTrue()
			{
				ResultValue = CompareValue;
			}

			public void InitializeFalse()
			{
				ResultValue = 0;
			}
		}
	}
}
