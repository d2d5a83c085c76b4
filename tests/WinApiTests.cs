using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using LorvoRa;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Windows API stand-in (stubs/winapi, libwinapi.so through LorvoRa.dll.config) as the desktop code path uses it.
	/// </summary>
	public class WinApiTests
	{
		private const uint HKEY_CURRENT_USER = 0x80000001;
		private const int ERROR_FILE_NOT_FOUND = 2;

		/// <summary>
		/// xUnit builds a new instance for each test, so each test works under its own GUID-named
		/// key.
		/// </summary>
		private string _keyName = @"Software\SSMWinApiTests" + Guid.NewGuid().ToString("N");

		[Fact]
		public void RegistryStringAndIntWrittenReadEnumeratedAndDeleted()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			reg.SetString(HKEY_CURRENT_USER, _keyName + @"\Sub", "Name", "192.168.0.10:10001");
			reg.SetInt(HKEY_CURRENT_USER, _keyName + @"\Sub", "Zoom", 3);

			Assert.Equal("192.168.0.10:10001", reg.GetString(HKEY_CURRENT_USER, _keyName + @"\Sub", "Name"));
			Assert.Equal(3, reg.GetInt(HKEY_CURRENT_USER, _keyName + @"\Sub", "Zoom"));

			// OpenKey gives 0 when the key cannot be opened, as the last assertion shows; any
			// other value is a handle closed right after use.
			uint key = reg.OpenKey(HKEY_CURRENT_USER, _keyName);
			Assert.NotEqual(0u, key);
			ArrayList subKeys = reg.GetSubKeyNames((int)key);
			reg.CloseKey(key);
			Assert.Equal(new ArrayList { "Sub" }, subKeys);

			key = reg.OpenKey(HKEY_CURRENT_USER, _keyName + @"\Sub");
			ArrayList valueNames = reg.GetSubKeyValueNames((int)key);
			reg.CloseKey(key);
			// ArrayList equality is ordered, so the value names must come back in the order they
			// were written.
			Assert.Equal(new ArrayList { "Name", "Zoom" }, valueNames);

			Assert.Equal(0, reg.DeleteValue(HKEY_CURRENT_USER, _keyName + @"\Sub", "Name"));
			Assert.Equal(0, reg.DeleteValue(HKEY_CURRENT_USER, _keyName + @"\Sub", "Zoom"));
			Assert.Equal("", reg.GetString(HKEY_CURRENT_USER, _keyName + @"\Sub", "Name"));
			// The child key is removed before its parent.
			Assert.Equal(0, reg.DeleteKey(HKEY_CURRENT_USER, _keyName + @"\Sub"));
			Assert.Equal(0, reg.DeleteKey(HKEY_CURRENT_USER, _keyName));
			Assert.Equal(0u, reg.OpenKey(HKEY_CURRENT_USER, _keyName));
		}

		[Fact]
		public void RegistryMissingValueReadsAsEmptyOrMinusOne()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			reg.SetInt(HKEY_CURRENT_USER, _keyName, "Present", 1);

			// A missing value reads as "" from GetString and -1 from GetInt, and a missing key
			// gives null from GetValue.
			Assert.Equal("", reg.GetString(HKEY_CURRENT_USER, _keyName, "Missing"));
			Assert.Equal(-1, reg.GetInt(HKEY_CURRENT_USER, _keyName, "Missing"));
			Assert.Null(reg.GetValue(HKEY_CURRENT_USER, _keyName + @"\NoSuchKey", "Missing"));
			Assert.Equal(ERROR_FILE_NOT_FOUND, reg.DeleteValue(HKEY_CURRENT_USER, _keyName, "Missing"));

			Assert.Equal(0, reg.DeleteKey(HKEY_CURRENT_USER, _keyName));
		}

		[Fact]
		public void TimerExpiresAfterItsInterval()
		{
			LorvoRa.Time.Timer timer = new LorvoRa.Time.Timer();
			ManualResetEvent expired = new ManualResetEvent(false);
			long elapsedMs = 0;
			Stopwatch watch = Stopwatch.StartNew();
			timer.IntervalExpired += delegate
			{
				elapsedMs = watch.ElapsedMilliseconds;
				expired.Set();
			};
			timer.Interval = 200;
			timer.Go();
			// Waiting at most 5 s makes a timer that never fires fail the test instead of hanging
			// it.
			bool fired = expired.WaitOne(5000);
			timer.Stop();

			Assert.True(fired);
			// For the 200 ms interval, this allows 10 ms of early firing and up to 1.8 s of
			// scheduling delay.
			Assert.InRange(elapsedMs, 190, 2000);
		}
	}
}
