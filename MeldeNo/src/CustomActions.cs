/*
 * Installer custom actions that store the install folder under a fixed HKLM key and delete that
 * key again, doing all registry work through RegistryUtil. On a 64-bit OS each step is repeated
 * with redirection off, so the 64-bit view is updated as well as the process's default view.
 */
using Microsoft.Deployment.WindowsInstaller;

namespace MeldeNo
{
	public class CustomActions
	{
		// レジストリのパス
		private static readonly string REG_KEY_SCLINK = @"SOFTWARE\Brother\SCLink\";
		/// <summary>
		/// The parent path ends in a backslash, so this concatenation gives a single separator
		/// before Ver1.
		/// </summary>
		private static readonly string REG_KEY_SCLINK_VER1 = REG_KEY_SCLINK + @"Ver1";

		/// <summary>
		/// WriteRegistry
		/// </summary>
		/// <param name="session">インストーラのセッション情報</param>
		/// <returns>カスタムアクション結果</returns>
		[CustomAction]
		public static ActionResult WriteRegistry(Session session)
		{
			session.Log("Begin WriteRegistry");

			// 引数チェック
			if (session == null)
			{
				session.Log("[ERROR] ArgumentNullException:session");
				return ActionResult.Failure;
			}
			if (session.CustomActionData == null)
			{
				session.Log("[ERROR] ArgumentNullException:session.CustomActionData");
				return ActionResult.Failure;
			}

			// カスタム アクション データを取得
			string sInstallFolderName = session["CustomActionData"];

			// セットアップ情報を更新
			RegistryUtil.SetValue(REG_KEY_SCLINK_VER1, "Path", sInstallFolderName, RegistryUtil.RootKey.HKLM);
			if (System.Environment.Is64BitOperatingSystem)
			{
				RegistryUtil.SetValue(REG_KEY_SCLINK_VER1, "Path", sInstallFolderName, RegistryUtil.RootKey.HKLM, false);
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// RemoveRegistry
		/// </summary>
		/// <param name="session">インストーラのセッション情報</param>
		/// <returns>カスタムアクション結果</returns>
		[CustomAction]
		public static ActionResult RemoveRegistry(Session session)
		{
			session.Log("Begin RemoveRegistry");

			// 引数チェック
			if (session == null)
			{
				session.Log("[ERROR] ArgumentNullException:session");
				return ActionResult.Failure;
			}

			// Ver1 is removed before its parent because DeleteSubKey only deletes a key with no
			// subkeys; if the parent has other children, that call fails, its error code is not
			// checked, and the action still returns Success.
			RegistryUtil.DeleteSubKeyTree(REG_KEY_SCLINK_VER1, RegistryUtil.RootKey.HKLM);
			RegistryUtil.DeleteSubKey(REG_KEY_SCLINK, RegistryUtil.RootKey.HKLM);
			if (System.Environment.Is64BitOperatingSystem)
			{
				RegistryUtil.DeleteSubKeyTree(REG_KEY_SCLINK_VER1, RegistryUtil.RootKey.HKLM, false);
				RegistryUtil.DeleteSubKey(REG_KEY_SCLINK, RegistryUtil.RootKey.HKLM, false);
			}
			return ActionResult.Success;
		}
	}
}
