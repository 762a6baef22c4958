using System;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using SearchOption = Microsoft.VisualBasic.FileIO.SearchOption;

namespace trcmbkup
{
	class Program
	{
		static void Main(string[] args)
		{
			Console.WriteLine("=== 全国制覇! とれいんCombat セーブデータ管理ツール ===");

			// Element 0 is the program path, so a length of 2 means exactly one dropped file.
			string[] commandLineArgs = Environment.GetCommandLineArgs(); //ドロップされたファイル名を取得

			/* もしドロップされたのがセーブデータだったらリストアする */
			if (commandLineArgs.Length == 2)
			{
				string restfile = commandLineArgs[1];


				// The match on tracom_v1 is case-sensitive, so any other casing is rejected as not
				// a save file.
				if (Path.GetExtension(restfile) == ".sol" && restfile.IndexOf("tracom_v1") != -1) //もしファイルの拡張子がsolでtracom_v1を含んでいたら
				{
					Console.WriteLine("セーブデータを検出しました。");

					string userProfile = Environment.GetEnvironmentVariable("USERPROFILE").ToString();
					string targetFolder = userProfile + @"\AppData\Roaming\Macromedia\Flash Player\#SharedObjects"; //フォルダを指定する
					string targetFile = "tracom_v1"; //検索する文字列を指定する
					bool ignoreCase = false;
					SearchOption searchType = SearchOption.SearchAllSubDirectories; //すべてのサブディレクトリを対象にする
					string[] searchFile = { "*.sol" };

					//指定フォルダ配下のすべてのサブディレクトリから
					//tracom_v1を含むsolファイルを検索（大文字小文字を区別）して、それらのフルパスを取得する
					System.Collections.ObjectModel.ReadOnlyCollection<string> realPath = FileSystem.FindInFiles(targetFolder, targetFile, ignoreCase, searchType, searchFile);
					string[] save = new string[2];
					for (var i = 0; i < 256; i++)
					{
						try
						{
							if (realPath[i].IndexOf(@"ixvevo.net") != -1)
							{
								save[0] = realPath[i];
							}
							else if (realPath[i].IndexOf(@"localhost") != -1)
							{
								save[1] = realPath[i];
							}
						}
						catch (System.ArgumentOutOfRangeException) //検索結果の末尾に達した場合
						{
							break;
						}
					}
					try
					{
						// The dropped file's path, not its contents, decides which current save is
						// overwritten; if that save was not found, its slot is null and File.Copy
						// throws ArgumentNullException, reported as no save found.
						if (restfile.IndexOf("ixvevo") != -1)
						{
							Console.WriteLine("Webのセーブデータをリストアします。");
							File.Copy(restfile, save[0], true); //オーバーライドのため、上書きを許可する
							Console.WriteLine("リストアが完了しました。");
						}
						else if (restfile.IndexOf("localhost") != -1)
						{
							Console.WriteLine("ローカルのセーブデータをリストアします。");
							File.Copy(restfile, save[1], true); //オーバーライドのため、上書きを許可する
							Console.WriteLine("リストアが完了しました。");
						}
						else
						{
							Console.WriteLine("ファイル名が不正です。このプログラムではリストアできません。");
						}

					}
					catch (UnauthorizedAccessException) //アクセス権がないとき
					{
						Console.WriteLine("アクセスが拒否されました。");
					}
					catch (ArgumentNullException) //リストア先のセーブデータがないとき
					{
						Console.WriteLine("セーブデータが見つかりません。");
					}
				}
				else
				{
					Console.WriteLine("セーブデータではない形式のファイルが検出されました。\nセーブデータはsolファイルです。");
				}
				/* バックアップ */
			}
			else if (commandLineArgs.Length == 1)
			{
				string userProfile = Environment.GetEnvironmentVariable("USERPROFILE").ToString();
				string targetFolder = userProfile + @"\AppData\Roaming\Macromedia\Flash Player\#SharedObjects"; //フォルダを指定する
				string targetFile = "tracom_v1"; //検索する文字列を指定する
				bool ignoreCase = false;
				SearchOption searchType = SearchOption.SearchAllSubDirectories; //すべてのサブディレクトリを対象にする
				string[] searchFile = { "*.sol" };

				//指定フォルダ配下のすべてのサブディレクトリから
				//tracom_v1を含むsolファイルを検索（大文字小文字を区別）して、それらのフルパスを取得する
				System.Collections.ObjectModel.ReadOnlyCollection<string> realPath = FileSystem.FindInFiles(targetFolder, targetFile, ignoreCase, searchType, searchFile);
				string[] save = new string[2];
				int datanum = 0;
				int selectnum = 0;
				// The loop ends by catching ArgumentOutOfRangeException at the end of the results;
				// at most 256 results are examined.
				for (var i = 0; i < 256; i++)
				{
					try
					{
						// When several matching files exist for one site, the later one in the
						// search results overwrites the earlier one in save; datanum counts each,
						// so the choice below is offered only when both sites have a save.
						if (realPath[i].IndexOf(@"ixvevo.net") != -1)
						{
							save[0] = realPath[i];
							datanum++;
							selectnum = 0;
						}
						else if (realPath[i].IndexOf(@"localhost") != -1)
						{
							save[1] = realPath[i];
							datanum++;
							selectnum = 1;
						}
					}
					catch (System.ArgumentOutOfRangeException) //検索結果の末尾に達した場合
					{
						break;
					}
				}
				if (datanum == 0)
				{
					Console.WriteLine("セーブデータが見つかりません。");
				}
				else
				{
					if (save[0] != null && save[1] != null)
					{
						Console.WriteLine("Webとローカルの両方のセーブデータが見つかりました。");
						Console.WriteLine("0を入力するとWebの、1を入力するとローカルのセーブデータを取得します。");
						Console.Write("セーブデータの選択:");
						// Only the first character is read, and the rest of the line is dropped so
						// that the final key wait still waits; any other key matches no case, so
						// nothing is copied and no completion is reported.
						selectnum = Console.Read();
						Console.ReadLine();
					}
					DateTime dt = DateTime.Now;
					/* バックアップ–時刻の抽出 */
					string saveformat = dt.ToString("yyyyMMddHHmmss");

					try
					{
						Directory.CreateDirectory(@"backup"); //なければ保存先フォルダを作る（すでに存在するならエラーは出ません）
					}
					catch (System.IO.IOException) //上記の事象で処理を出すとウザいから何もしないよう
					{
					}
					catch (UnauthorizedAccessException) //アクセス権がないとき
					{
						Console.WriteLine("アクセスが拒否されました。");
						Console.WriteLine("何かキーを押すと終了します...");
						Console.Read();
						Environment.Exit(0);
					}

					try
					{
						switch (selectnum)
						{
							case 0:
							// Console.Read returns a character code, so the typed key arrives as
							// '0' (48) or '1' (49), while case 0 and case 1 take the value set
							// during the search when only one site has a save.
							case '0':
								Console.WriteLine("Webのセーブデータを取得します。");
								// The timestamp is precise to the second, so a second backup
								// within the same second fails, because File.Copy does not
								// overwrite here.
								File.Copy(save[0], @"backup\" + saveformat + @"ixvevo.tracom_v1.sol");
								Console.WriteLine("バックアップが完了しました。");
								break;
							case 1:
							case '1':
								Console.WriteLine("ローカルのセーブデータを取得します。");
								File.Copy(save[1], @"backup\" + saveformat + @"localhost.tracom_v1.sol");
								Console.WriteLine("バックアップが完了しました。");
								break;
						}
					}
					catch (UnauthorizedAccessException) //アクセス権がないとき
					{
						Console.WriteLine("アクセスが拒否されました。");
					}
				}
			}
			else
			{
				Console.WriteLine("2個以上のファイルがドロップされました。\nファイルは1個だけドロップしてください。");
			}

			Console.WriteLine("何かキーを押すと終了します...");
			Console.Read();
			Environment.Exit(0);
		}
	}
}
