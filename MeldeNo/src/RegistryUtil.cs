/*
 * Wraps Microsoft.Win32 registry access behind static helpers keyed by a root enum, a subkey path
 * and a view flag. Every call resolves its hive through GetRootRegistryKey, where true means the
 * process's default view and false means the 64-bit view. Most helpers catch exceptions and report
 * a Win32-style uint code instead of throwing. The name-list helpers return null on failure, and
 * the open and create helpers return null when the root cannot be resolved.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MeldeNo
{
	/// <summary>
	/// レジストリコントローラ
	/// </summary>
	public class RegistryUtil
	{
		/// <summary>
		/// ルートキー列挙
		/// </summary>
		public enum RootKey
		{
			HKCR,	/// <summary>ClassesRoot</summary>
			HKCU,	/// <summary>CurrentUser</summary>
			HKLM,	/// <summary>LocalMachine</summary>
			HKU,	/// <summary>Users</summary>
			HKCC,	/// <summary>CurrentConfig</summary>
		}

		/// <summary>
		/// Function return values
		/// </summary>
		public static readonly uint ERROR_SUCCESS = 0;
		/// <summary>
		/// Returned by GetValue when the key exists but the value is missing or has another type.
		/// </summary>
		public static readonly uint ERROR_INVALID_PARAMETER = 87;
		/// <summary>
		/// Default result of the value and delete helpers; it stays unchanged when the root or key
		/// cannot be opened, and it is the fallback when a caught exception leaves no last Win32
		/// error.
		/// </summary>
		public static readonly uint ERROR_FUNCTION_FAILED = 1627;

		/// <summary>
		/// RegistryKeyオブジェクトを返す
		/// </summary>
		/// <param name="key">対象キー</param>
		/// <param name="rootKey">ルートキー</param>
		/// <param name="x64Redirection">ファイルシステムのリダイレクション設定</param>
		/// <param name="writable">true:書き込み可、false:読み取り専用</param>
		/// <returns>RegistryKeyオブジェクト</returns>
		public static RegistryKey OpenSubKey(string key, RootKey rootKey, bool x64Redirection, bool writable)
		{
			// The returned subkey handle is a separate object from the root, so it stays usable
			// after the root is disposed; the caller owns it and must dispose it. The result is
			// null for an unknown root or a missing key.
			using (RegistryKey registryKey = GetRootRegistryKey(rootKey, x64Redirection))
			{
				return null != registryKey ? registryKey.OpenSubKey(key, writable) : null;
			}
		}

		/// <summary>
		/// 新しいサブキーを作成して、指定したキーにちゃくする
		/// </summary>
		/// <param name="key">対象キー</param>
		/// <param name="rootKey">ルートキー</param>
		/// <param name="x64Redirection">ファイルシステムのリダイレクション設定</param>
		/// <returns>RegistryKeyオブジェクト</returns>
		public static RegistryKey CreateSubKey(string key, RootKey rootKey, bool x64Redirection)
		{
			using (RegistryKey registryKey = GetRootRegistryKey(rootKey, x64Redirection))
			{
				// Opens the key if it exists or creates it if not, including every missing level
				// of the path, and always returns it writable.
				return null != registryKey ? registryKey.CreateSubKey(key) : null;
			}
		}

		/// <summary>
		/// キーの存在をチェック
		/// </summary>
		/// <param name="key">対象キー</param>
		/// <param name="rootKey">ルートキー</param>
		/// <param name="x64Redirection">ファイルシステムのリダイレクション設定</param>
		/// <returns>true:存在する、false:存在しない</returns>
		public static bool IsKeyExist(string key, RootKey rootKey = RootKey.HKLM, bool x64Redirection = true)
		{
			// No try block is used here, so exceptions raised while opening, such as a permissions
			// error, reach the caller instead of producing false.
			using (var registryKey = OpenSubKey(key, rootKey, x64Redirection, false))
			{
				if (null == registryKey)
					return false;
			}

			return true;
		}

		/// <summary>
		/// 値を取得
		/// </summary>
		/// <param name="key">対象キー</param>
		/// <param name="name">レジストリから取得する値の名前</param>
		/// <param name="value">返される値</param>
		/// <param name="rootKey">ルートキー</param>
		/// <param name="x64Redirection">ファイルシステムのリダイレクション設定</param>
		/// <returns>エラーコード</returns>
		public static uint GetValue<T>(string key, string name, ref T value, RootKey rootKey = RootKey.HKLM, bool x64Redirection = true)
		{
			uint error = ERROR_FUNCTION_FAILED;
			try
			{
				using (var registryKey = OpenSubKey(key, rootKey, x64Redirection, false))
				{
					// When the key cannot be opened, value is left as the caller passed it and the
					// result stays 1627.
					if (null != registryKey)
					{
						// A missing value comes back as null, and null is never of type T, so it
						// takes the 87 branch. Example: a stored DWORD read with T = int succeeds,
						// but the same value read with T = string returns 87 and sets value to
						// null.
						object tmpValue = registryKey.GetValue(name);
						if (tmpValue is T)
						{
							value = (T)tmpValue;
							error = ERROR_SUCCESS;
						}
						else
						{
							value = default(T);
							error = ERROR_INVALID_PARAMETER;
						}
					}
				}
			}
			catch
			{
				// Uses the last Win32 error recorded for the thread if it is nonzero; otherwise
				// the result falls back to 1627.
				error = ERROR_SUCCESS != Marshal.GetLastWin32Error() ? (uint)Marshal.GetLastWin32Error() : ERROR_FUNCTION_FAILED;
			}
			return error;
		}

		/// <summary>
		/// サブキー名取得
		/// </summary>
		/// <param name="key">対象キー</param>
		/// <param name="rootKey">ルートキー</param>
		/// <param name="x64Redirection">ファイルシステムのリダイレクション設定</param>
		/// <returns>サブキー名配列</returns>
		public static string[] GetSubKeyNames(string key, RootKey rootKey = RootKey.HKLM, bool x64Redirection = true)
		{
			try
			{
				using (var registryKey = OpenSubKey(key, rootKey, x64Redirection, false))
				{
					// A key that exists but has no subkeys gives an empty array, whereas a missing
					// key or any exception gives null, so callers can tell the two cases apart.
					if (null != registryKey)
						return registryKey.GetSubKeyNames();
				}
			}
			catch { }
			return null;
		}

		/// <summary>
		/// 値名取得
		/// </summary>
		/// <param name="key">対象キー</param>
		/// <param name="rootKey">ルートキー</param>
		/// <param name="x64Redirection">ファイルシステムのリダイレクション設定</param>
		/// <returns>値名配列</returns>
		public static string[] GetValueNames(string key, RootKey rootKey = RootKey.HKLM, bool x64Redirection = true)
		{
			try
			{
				using (var registryKey = OpenSubKey(key, rootKey, x64Redirection, false))
				{
					if (null != registryKey)
						return registryKey.GetValueNames();
				}
			}
			catch { }
			return null;
		}

		/// <summary>
		/// 値を設定
		/// </summary>
		/// <param name="key">対象キー</param>
		/// <param name="name">設定する値の名前。空の文字列('')を指定すると、既定値が設定されます</param>
		/// <param name="value">設定する値</param>
		/// <param name="rootKey">ルートキー</param>
		/// <param name="x64Redirection">ファイルシステムのリダイレクション設定</param>
		/// <returns>エラーコード</returns>
		public static uint SetValue<T>(string key, string name, T value, RootKey rootKey = RootKey.HKLM, bool x64Redirection = true)
		{
			uint error = ERROR_FUNCTION_FAILED;
			try
			{
				// SetValue uses create rather than open, so writing to a missing path builds the
				// whole path first. The registry type is inferred from the runtime type of value:
				// for example, an int is stored as a DWORD and a string as a string value.
				using (var registryKey = CreateSubKey(key, rootKey, x64Redirection))
				{
					if (null != registryKey)
					{
						registryKey.SetValue(name, value);
						error = ERROR_SUCCESS;
					}
				}
			}
			catch
			{
				error = ERROR_SUCCESS != Marshal.GetLastWin32Error() ? (uint)Marshal.GetLastWin32Error() : ERROR_FUNCTION_FAILED;
			}
			return error;
		}

		/// <summary>
		/// 値を削除
		/// </summary>
		/// <param name="key">対象キー</param>
		/// <param name="name">値の名前(空の文字列を指定すると、既定の値が削除されます)</param>
		/// <param name="rootKey">ルートキー</param>
		/// <param name="x64Redirection">ファイルシステムのリダイレクション設定</param>
		/// <param name="throwOnMissingValue">指定された値が存在しない場合に例外 (ArgumentException)を発生させる場合は true、何もしない場合は false。既定値は false です。</param>
		/// <returns>エラーコード</returns>
		public static uint DeleteValue(string key, string name, RootKey rootKey = RootKey.HKLM, bool x64Redirection = true, bool throwOnMissingValue = false)
		{
			uint error = ERROR_FUNCTION_FAILED;
			try
			{
				// The key has to be opened writable before a value can be deleted. With the
				// default false for throwOnMissingValue, a missing value still returns success,
				// while a missing key returns 1627.
				using (var registryKey = OpenSubKey(key, rootKey, x64Redirection, true))
				{
					if (null != registryKey)
					{
						registryKey.DeleteValue(name, throwOnMissingValue);
						error = ERROR_SUCCESS;
					}
				}
			}
			catch
			{
				error = ERROR_SUCCESS != Marshal.GetLastWin32Error() ? (uint)Marshal.GetLastWin32Error() : ERROR_FUNCTION_FAILED;
			}
			return error;
		}

		/// <summary>
		/// 指定されたキーとそのすべてのサブキーを削除
		/// </summary>
		/// <param name="key">対象キー</param>
		/// <param name="rootKey">ルートキー</param>
		/// <param name="x64Redirection">ファイルシステムのリダイレクション設定</param>
		/// <param name="throwOnMissingSubKey">指定されたキーを削除できない場合 (指定したサブキーが見つからない場合など)に、例外 (ArgumentException) を発生させる場合は true 、何もしない場合は false 。既定値は false です。</param>
		/// <returns>エラーコード</returns>
		public static uint DeleteSubKeyTree(string key, RootKey rootKey = RootKey.HKLM, bool x64Redirection = true, bool throwOnMissingSubKey = false)
		{
			uint error = ERROR_FUNCTION_FAILED;
			using (RegistryKey registryKey = GetRootRegistryKey(rootKey, x64Redirection))
			{
				if (registryKey != null)
				{
					try
					{
						// Removes the key together with all its descendants. With
						// throwOnMissingSubKey false, an absent key counts as success, which lets
						// uninstall run more than once.
						registryKey.DeleteSubKeyTree(key, throwOnMissingSubKey);
						error = ERROR_SUCCESS;
					}
					catch
					{
						error = ERROR_SUCCESS != Marshal.GetLastWin32Error() ? (uint)Marshal.GetLastWin32Error() : ERROR_FUNCTION_FAILED;
					}
				}
			}
			return error;
		}

		/// <summary>
		/// 指定されたサブキーを削除
		/// </summary>
		/// <param name="key">対象キー</param>
		/// <param name="rootKey">ルートキー</param>
		/// <param name="x64Redirection">ファイルシステムのリダイレクション設定</param>
		/// <param name="throwOnMissingSubKey">指定されたキーを削除できない場合 (指定したサブキーが見つからない場合など)に、例外 (ArgumentException) を発生させる場合は true 、何もしない場合は false 。既定値は false です。</param>
		/// <returns>エラーコード</returns>
		public static uint DeleteSubKey(string key, RootKey rootKey = RootKey.HKLM, bool x64Redirection = true, bool throwOnMissingSubKey = false)
		{
			uint error = ERROR_FUNCTION_FAILED;
			using (RegistryKey registryKey = GetRootRegistryKey(rootKey, x64Redirection))
			{
				if (registryKey != null)
				{
					try
					{
						// Unlike DeleteSubKeyTree, this throws InvalidOperationException when the
						// key still has children; that exception lands in the catch block, so the
						// key is left in place and a nonzero code is returned.
						registryKey.DeleteSubKey(key, throwOnMissingSubKey);
						error = ERROR_SUCCESS;
					}
					catch
					{
						error = ERROR_SUCCESS != Marshal.GetLastWin32Error() ? (uint)Marshal.GetLastWin32Error() : ERROR_FUNCTION_FAILED;
					}
				}
			}
			return error;
		}

		/// <summary>
		/// ルートのRegistryKeyオブジェクトを取得する
		/// </summary>
		/// <param name="rootKey">ルートキー</param>
		/// <param name="x64Redirection">ファイルシステムのリダイレクション設定</param>
		/// <returns>ルートのRegistryKeyオブジェクト</returns>
		private static RegistryKey GetRootRegistryKey(RootKey rootKey, bool x64Redirection)
		{
			RegistryKey registry = null;
			// An enum value outside the five members matches no case and yields null, which
			// callers turn into a null result or the 1627 code.
			switch (rootKey)
			{
				case RootKey.HKCR:
					// When the flag is true, the static base key is returned, and it follows the
					// process's bitness; when false, the base key is opened explicitly in the
					// 64-bit view. Each branch follows this same pattern for its hive.
					registry = x64Redirection ? Registry.ClassesRoot : RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64);
					break;
				case RootKey.HKCU:
					registry = x64Redirection ? Registry.CurrentUser : RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
					break;
				case RootKey.HKLM:
					registry = x64Redirection ? Registry.LocalMachine : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
					break;
				case RootKey.HKU:
					registry = x64Redirection ? Registry.Users : RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64);
					break;
				case RootKey.HKCC:
					registry = x64Redirection ? Registry.CurrentConfig : RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, RegistryView.Registry64);
					break;
			}
			return registry;
		}
	}
}
