/*
 * Uploads the signed-in user's local photos and database to the web API, downloads and imports the
 * server's database, probes whether the API can be reached, and condenses terms notices into one
 * model. The upload entry points read the stored role info and call PushPhoto and then PushData.
 * When those succeed, they empty the pending Guid lists and write the role info back through
 * DataUtil. PushPhoto picks the files newer than the server's last-upload time for each size;
 * PushData sends the unsent work diaries, then the database file, then a sync request. The App
 * flags IsConnectingUrl and HttpClientFlg are set by the probe methods, and PushPhoto and SyncData
 * give up when IsConnectingUrl is false.
 */
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Database;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BraneNix.MobileApp
{
    public static class DataSyncUtil
    {
        /// <summary>
        /// This order sets the upload order in PushPhoto: the three sized variants go first and Raw
        /// goes last. Raw files are never uploaded, only deleted once every sized file in a pass
        /// has gone up.
        /// </summary>
        private static readonly List<PhotoSize> PhotoSizeList = new List<PhotoSize> { PhotoSize.S, PhotoSize.M, PhotoSize.L, PhotoSize.Raw };

        /// <summary>
        /// Both IsConnectingUrl overloads use this field. Each assigns a new HttpClient here and
        /// disposes it at the end of its using block, so between probes the field holds a disposed
        /// client.
        /// </summary>
        private static HttpClient client;

        /// <summary>
        /// データの送信
        /// </summary>
        public static async Task<bool> SyncDataUpload(Guid UserId, bool BackUpFlg = false)
        {
            // Returns true when nothing needs sending. For roles below 4 without BackUpFlg, the
            // pending lists are discarded without upload; for role 4 or above with empty photo and
            // diary lists, nothing is sent. BackUpFlg forces a full push whatever the role or
            // lists.
            DataUtil dataUtil = new Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            var RoleInInfo = dataUtil.CurrentUserRoleInInfo;

            if (RoleInInfo.UserRole >= 4 || BackUpFlg)
            {
                // Only the photo and diary lists start an upload. Pending SetTrapUnsentList or
                // WorkDiaryUnsentList entries alone do not, though they are cleared after a
                // successful push.
                if (RoleInInfo.PhotoUpdateList.Any() || RoleInInfo.DiaryUpdateList.Any() || BackUpFlg)
                {
                    try
                    {
                        // Photos go before the database. PushData runs even when PushPhoto
                        // returned false, and the lists are emptied only when both succeed.
                        bool PushPhotoFlg = await DataSyncUtil.PushPhoto(UserId);
                        bool PushDataFlg = await DataSyncUtil.PushData(UserId);

                        if ((PushPhotoFlg && PushDataFlg))
                        {
                            RoleInInfo.PhotoUpdateList = new List<Guid>();
                            RoleInInfo.DiaryUpdateList = new List<Guid>();
                            RoleInInfo.SetTrapUnsentList = new List<Guid>();
                            RoleInInfo.WorkDiaryUnsentList = new List<Guid>();
                            dataUtil.CurrentUserRoleInInfo = RoleInInfo;

                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        // Any exception from either push is reported as false, and the pending
                        // lists are not rewritten here.
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // Users below role 4 don't upload, so their pending changes are dropped and the
                // caller sees success.
                RoleInInfo.PhotoUpdateList = new List<Guid>();
                RoleInInfo.DiaryUpdateList = new List<Guid>();
                RoleInInfo.SetTrapUnsentList = new List<Guid>();
                RoleInInfo.WorkDiaryUnsentList = new List<Guid>();
                dataUtil.CurrentUserRoleInInfo = RoleInInfo;

                return true;
            }
        }

        /// <summary>
        /// データの送信
        /// </summary>
        public static async Task SyncDataUploadNoRes(Guid UserId)
        {
            // Same flow as SyncDataUpload without the backup override. Failures and exceptions are
            // swallowed, so the pending lists stay stored for a later attempt.
            DataUtil dataUtil = new Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            var RoleInInfo = dataUtil.CurrentUserRoleInInfo;

            if (RoleInInfo.UserRole >= 4)
            {
                if (RoleInInfo.PhotoUpdateList.Any() || RoleInInfo.DiaryUpdateList.Any())
                {
                    try
                    {
                        bool PushPhotoFlg = await DataSyncUtil.PushPhoto(UserId);
                        bool PushDataFlg = await DataSyncUtil.PushData(UserId);

                        if ((PushPhotoFlg && PushDataFlg))
                        {
                            RoleInInfo.PhotoUpdateList = new List<Guid>();
                            RoleInInfo.DiaryUpdateList = new List<Guid>();
                            RoleInInfo.SetTrapUnsentList = new List<Guid>();
                            RoleInInfo.WorkDiaryUnsentList = new List<Guid>();
                            dataUtil.CurrentUserRoleInInfo = RoleInInfo;
                        }
                    }
                    catch
                    {

                    }
                }
            }
            else
            {
                RoleInInfo.PhotoUpdateList = new List<Guid>();
                RoleInInfo.DiaryUpdateList = new List<Guid>();
                RoleInInfo.SetTrapUnsentList = new List<Guid>();
                RoleInInfo.WorkDiaryUnsentList = new List<Guid>();
                dataUtil.CurrentUserRoleInInfo = RoleInInfo;
            }
        }

        /// <summary>
        /// 写真再送信用データの送信
        /// </summary>
        public static async Task SyncPhotoUploadNoRes(Guid UserId)
        {
            // Either pending list starts the photo push, but success clears only PhotoUpdateList.
            // Diary changes are left for PushData.
            DataUtil dataUtil = new Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            var RoleInInfo = dataUtil.CurrentUserRoleInInfo;

            if (RoleInInfo.UserRole >= 4)
            {
                if (RoleInInfo.PhotoUpdateList.Any() || RoleInInfo.DiaryUpdateList.Any())
                {
                    try
                    {
                        bool PushPhotoFlg = await DataSyncUtil.PushPhoto(UserId);

                        if (PushPhotoFlg)
                        {
                            RoleInInfo.PhotoUpdateList = new List<Guid>();
                            dataUtil.CurrentUserRoleInInfo = RoleInInfo;
                        }
                    }
                    catch
                    {

                    }
                }
            }
            else
            {
                RoleInInfo.PhotoUpdateList = new List<Guid>();
                dataUtil.CurrentUserRoleInInfo = RoleInInfo;
            }
        }

        /// <summary>
        /// 写真の送信
        /// </summary>
        public static async Task<bool> PushPhoto(Guid UserId)
        {
            // Each pass rebuilds the upload list, and a failed upload restarts from the top.
            // LoopIndex is checked before it is incremented, so four passes run (0 to 3) and the
            // fifth sees 4 > 3 and returns false.
            bool loopFlg = true;
            int LoopIndex = 0;

            while (loopFlg)
            {
                // Connectivity is checked on every pass, so a dropped connection ends the retries
                // at once with false.
                if (!DeviceUtil.IsConnectingNetwork)
                {
                    return false;
                }
                if (!App.IsConnectingUrl)
                {
                    return false;
                }
                if(LoopIndex > 3)
                {
                    return false;
                }
                LoopIndex += 1;

                try
                {
                    // Queried again on each pass, so the list reflects the server's current
                    // last-upload timestamps.
                    var uploadTarget = await GetUploadPhotoList(UserId);
                    bool LoopBreak = false;

                    foreach (var size in PhotoSizeList)
                    {
                        // uploadTarget holds a key for each entry of PhotoSizeList, because
                        // GetUploadPhotoList adds every size, so this lookup finds a list each
                        // time.
                        foreach (var file in uploadTarget[size])
                        {
                            if (size != PhotoSize.Raw)
                            {
                                if (!await DataSyncUtil.UploadPhoto(UserId, size, file))
                                {
                                    // The first failed upload abandons the remaining files and
                                    // sizes for this pass.
                                    LoopBreak = true;
                                    break;
                                }
                            }
                        }
                        if (LoopBreak)
                        {
                            break;
                        }
                    }
                    if (LoopBreak)
                    {
                        loopFlg = true;
                        continue;
                    }
                    else
                    {
                        // Raw files are deleted only when every sized file in this pass uploaded.
                        // A failed delete is ignored, so that file may be listed again next time.
                        foreach (var size in PhotoSizeList)
                        {
                            foreach (var file in uploadTarget[size])
                            {
                                if (size == PhotoSize.Raw)
                                {
                                    try
                                    {
                                        file.Delete();
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }
                    }

                    break;
                }
                catch(Exception ex)
                {
                    var message = ex.Message;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sqlデータの送信
        /// </summary>
        public static async Task<bool> PushData(Guid UserId)
        {

            // Order matters: the server's last-upload timestamp is read before the new database
            // goes up, and that earlier value is what SyncToServer receives. isServerOnline is
            // stored as false on each failure after the first network check, and as true only when
            // the whole sequence succeeds.
            DataUtil dataUtil = new Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            var LoginId = dataUtil.CurrentLoggedInInfo.UserId;
            var imgMan = new ImageManager(Config.UserFilePath(LoginId));
            var RoleInInfo = dataUtil.CurrentUserRoleInInfo;

            if (!DeviceUtil.IsConnectingNetwork)
            {
                return false;
            }
            // The device reports a network but the check fails, so the server is recorded as
            // offline before giving up.
            if (!DeviceUtil.CheckConnectingNetwork())
            {
                RoleInInfo.isServerOnline = false;
                dataUtil.CurrentUserRoleInInfo = RoleInInfo;
                return false;
            }

            try
            {
                var fi = new System.IO.FileInfo(Config.DatabaseFilePath);
                var remoteTimestamp = await new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey).DataLastUploaded(UserId);

                // The unsent work diaries are sent as records built from the local database and
                // the photo folder. The reply must be the literal string "true", or the push
                // aborts.
                var editableList = RoleInInfo.WorkDiaryUnsentList;
                var diaryRawList = new TrapWorkDiaryModel().GetByDiaryIDList(editableList, dataUtil.ConnectionString, imgMan.PhotoDirPath);
                var linkDiaryStatus = await new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey).LinkWorkDiaryUploadList(diaryRawList);
                if (linkDiaryStatus != "true")
                {
                    throw new Exception();
                }
                // Cleared in memory once the diaries are accepted. If a later step fails, the
                // write at the end of the method stores the list still cleared.
                RoleInInfo.WorkDiaryUnsentList = new List<Guid>();
                DateTime localNow = System.DateTime.Now;

                // The database file is sent with the current local time, converted by
                // TimeUtil.ToUtcTime, as its data timestamp.
                if (await DataSyncUtil.UploadDatabase(UserId, TimeUtil.ToUtcTime(localNow), fi))
                {
                    // A half-second pause separates the database upload from the sync request.
                    await Task.Delay(500);
                    if (await SyncToServer(UserId, remoteTimestamp))
            {
                        RoleInInfo.DiaryUpdateList = new List<Guid>();
                        RoleInInfo.SetTrapUnsentList = new List<Guid>();
                        RoleInInfo.isServerOnline = true;
                        dataUtil.CurrentUserRoleInInfo = RoleInInfo;
                        return true;
                    }
                }
            }
            catch
            {
                
            }

            // Reached after an exception, or when the database upload or the sync request returns
            // false.
            RoleInInfo.isServerOnline = false;
            dataUtil.CurrentUserRoleInInfo = RoleInInfo;
            return false;
        }

        #region データ同期

        /// <summary>
        /// データの同期
        /// </summary>
        public static async Task SyncData(Guid UserId)
        {
            // Downloads the server's latest database into the import path. When one arrives,
            // AlterDb runs on both the local and import databases before ImportDb brings the
            // import into the local file for UserId. Any failure, including no network or an
            // unreachable API, returns silently.
            try
            {
                if (!DeviceUtil.IsConnectingNetwork)
                {
                    return;
                }
                if (!App.IsConnectingUrl)
                {
                    return;
                }

                var fi = new System.IO.FileInfo(Config.DatabaseFilePath);
                var dataUtil = new DataUtil(Config.DatabaseFilePath);

                //需要なDatabase情報の確認
                var tmpdbFi = await DownloadDatabase(UserId);
                // DownloadDatabase returns null both when the server sends nothing and on any
                // error, so either case skips the import.
                if (tmpdbFi != null)
                {
                    var db = new DbManager(Config.DatabaseFilePath);
                    db.AlterDb();
                    new DbManager(Config.ImportDatabaseFilePath).AlterDb();
				    db.ImportDb(UserId, Config.ConnectionString, Config.ImportConnectionString, Config.DatabaseFilePath);
				}
            }
            catch (Exception ex)
            {
                var message = ex.Message;

            }
        }

		/// <summary>
		/// URL接続確認
		/// </summary>
		public static async Task IsConnectingUrl()
        {
            // Probes the API with an empty JSON POST carrying the API key header and stores the
            // result in App.IsConnectingUrl. It is true only for HTTP 200 and false for other
            // statuses, timeouts or errors. Without a device network it sets false and makes no
            // request.
            try
            {
				if (!DeviceUtil.IsConnectingNetwork)
				{
					App.IsConnectingUrl = false;
                }
                else 
                {
					// HttpClientFlg being false means another probe is running, so this call
					// returns without probing.
					if (!App.HttpClientFlg)
					{
						return;
					}
					App.HttpClientFlg = false;

					// A fresh client is made for each probe; the API key goes under the header
					// name held in App.Header.
					using (client = new HttpClient())
					{
						using (var content = new StringContent("", Encoding.UTF8, "application/json"))
						{
							content.Headers.Add(App.Header, Config.ApiKey);
							content.Headers.ContentType.MediaType = "application/json";

							// A three-second limit keeps the probe short. A timeout surfaces as
							// TaskCanceledException, which is caught below.
							client.Timeout = TimeSpan.FromMilliseconds(3000);

							HttpResponseMessage response = null;

							// POSTでjsonを送信
							response = await client.PostAsync(Config.WebApiBaseUrl + "/Account/InfoList", content).ConfigureAwait(false);

							if (response.StatusCode == HttpStatusCode.OK)
							{
								App.IsConnectingUrl = true;
							}
							else
							{
								App.IsConnectingUrl = false;
							}
						}
					}
				}
			}
            catch (WebException ex)
            {
                App.IsConnectingUrl = false;
				var message = ex.Message;
			}
            catch (TaskCanceledException ex)
            {
                App.IsConnectingUrl = false;
                var message = ex.Message;
            }
            catch (Exception ex)
            {
                App.IsConnectingUrl = false;
                var message = ex.Message;
            }
            finally
            {
				// Runs on every exit and sets the guard back to true for the next probe.
				App.HttpClientFlg = true;
			}
        }

		/// <summary>
		/// URL接続確認
		/// </summary>
		public static async Task IsConnectingUrl(Guid UserId)
		{
			// Like the parameterless probe, but it posts {"UserId": ...} to the role endpoint. On
			// 200 it copies the returned role and group user list into the stored role info, marks
			// the server online, and mirrors the role into the user info as RoleFlg. A non-200
			// reply or any error sets IsConnectingUrl to false and rethrows to the caller.
			try
			{
				DataUtil dataUtil = new Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
				var LinkUserInfo = dataUtil.CurrentUserRoleInInfo;
				var UserInfo = dataUtil.CurrentUserInInfo;

				if (!DeviceUtil.IsConnectingNetwork)
                {
					App.IsConnectingUrl = false;
				}
                else 
                {
					if (!App.HttpClientFlg)
					{
						return;
					}
					App.HttpClientFlg = false;

					using (client = new HttpClient())
					{
						using (var content = new StringContent(JsonConvert.SerializeObject(new { UserId }), Encoding.UTF8, "application/json"))
						{
							content.Headers.Add(App.Header, Config.ApiKey);
							UserLinkModel userLinkInfo = new UserLinkModel();
							HttpResponseMessage response = null;

							// POSTでjsonを送信
							response = await client.PostAsync(Config.WebApiBaseUrl + "/Organization/UserRoleInfo", content).ConfigureAwait(false);

							if (response.StatusCode == HttpStatusCode.OK)
							{
								userLinkInfo = UserLinkModel.Deserialize(await response.Content.ReadAsStringAsync());

                                LinkUserInfo.UserRole = userLinkInfo.UserRole;
                                LinkUserInfo.GroupUserIDList = userLinkInfo.GroupUserIDList;
								LinkUserInfo.isServerOnline = true;
                                dataUtil.CurrentUserRoleInInfo = LinkUserInfo;

								UserInfo.RoleFlg = userLinkInfo.UserRole;
								dataUtil.CurrentUserInInfo = UserInfo;

								App.IsConnectingUrl = true;
							}
							else
							{
								// A non-200 reply is turned into an exception, so the catch blocks
								// below mark the API unreachable and pass the error on.
								throw new Exception();
							}
						}
					}
				}
			}
			catch (WebException ex)
			{
				App.IsConnectingUrl = false;
				throw ex;
			}
			catch (TaskCanceledException ex)
            {
				App.IsConnectingUrl = false;
				throw ex;
			}
			catch (Exception ex)
			{
				App.IsConnectingUrl = false;
                throw ex;
			}
			finally
			{
				App.HttpClientFlg = true;
			}
		}
		#endregion

        /// <summary>
        /// 規約情報の取得
        /// </summary>
        public static AgreeInfoModel getAgreeInfoList(IEnumerable<InfoModel> inforesult)
        {
            // Slot 0 of each array holds Terms_of_Service and slot 1 holds Privacy_Policy. Other
            // info types, apart from the two registration messages, are ignored. The Latest arrays
            // track the newest item of each type, while the Information arrays and AgreeFlg track
            // the newest item whose InformationFlg is set.
            var result = new AgreeInfoModel();

            // Items are visited oldest first, so each New_Registration and Update_Registration
            // message is overwritten by newer ones; the last, newest one wins.
            inforesult.OrderBy(d => d.InfoDateTime).ToList().ForEach(item =>
            {
                if (item.InfoType == "New_Registration")
                {
                    result.FirstMessage = item.Message;
                    return;
                }
                if (item.InfoType == "Update_Registration")
                {
                    result.UpdateMessage = item.Message;
                    return;
                }

                int index;
                if (item.InfoType == "Terms_of_Service")
                {
                    index = 0;
                }
                else if (item.InfoType == "Privacy_Policy")
                {
                    index = 1;
                }
                else
                {
                    return;
                }

                // The comparison is strict, so with equal InfoDateTime the item seen first in the
                // sorted order stays. For example, of two Privacy_Policy items with the same time,
                // the one earlier in the input keeps slot 1, since OrderBy keeps input order for
                // ties.
                if (result.LatestInfoDateTime[index] < item.InfoDateTime)
                {
                    result.LatestVersion[index] = item.Version;
                    result.LatestMessage[index] = (item.Message ?? "").Trim();
                    result.LatestLinkMessage[index] = (item.LinkMessage ?? "").Trim();
                    result.LatestInfoDateTime[index] = item.InfoDateTime;
                    result.LatestURL[index] = item.URL;
                }
                // AgreeFlg for a slot becomes true once any flagged item of that type appears, and
                // nothing here sets it back.
                if (result.InformationDateTime[index] < item.InfoDateTime && item.InformationFlg)
                {
                    result.InformationVersion[index] = item.Version;
                    result.InformationLinkMessage[index] = (item.LinkMessage ?? "").Trim();
                    result.InformationDateTime[index] = item.InfoDateTime;
                    result.AgreeFlg[index] = true;
                }
            });

            return result;
        }

		/// <summary>
		/// 写真一覧の取得
		/// </summary>
		private static async Task<Dictionary<PhotoSize, IEnumerable<FileInfo>>> GetUploadPhotoList(Guid UserId)
        {
            // Returns sized photos only when their raw counterpart is also pending upload. A raw
            // name is cut at its last underscore, so "a_2.jpg" keys as "a.jpg"; a sized name drops
            // its ".size." part, so "a.m.jpg" checks "a.jpg". Sized files without a matching raw
            // key are left out.
            var result = new Dictionary<PhotoSize, IEnumerable<FileInfo>>();
            DataSyncApi webApi = new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey);

            result.Add(PhotoSize.Raw, new List<FileInfo>());
            result[PhotoSize.Raw] = await GetPhotoList(webApi, UserId, PhotoSize.Raw);

            Dictionary<string, string> RawPhotoDic = new Dictionary<string, string>();
            result[PhotoSize.Raw].ToList().ForEach(item =>
            {
                string targetname = item.Name;

                // With no underscore, or one only at position 0, the name is used as it is.
                if (item.Name.LastIndexOf("_") > 0)
                {
                    targetname = targetname.Substring(0,item.Name.LastIndexOf("_")) + ".jpg";
                }

                // The dictionary acts as a set, so duplicate base names simply overwrite each
                // other.
                RawPhotoDic[targetname] = targetname;
            });

            foreach (var size in PhotoSizeList)
            {
                if (size != PhotoSize.Raw)
                {
                    var ret = new List<FileInfo>();

                    // Every size gets a key even when its list ends up empty, and PushPhoto's
                    // lookups rely on that.
                    result.Add(size, new List<FileInfo>());
                    var list = await GetPhotoList(webApi, UserId, size);
                    list.ForEach(item =>
                    {
                        var filechk = item.Name.Replace("."+ size.ToString().ToLower() +".", ".");
                        if(RawPhotoDic.ContainsKey(filechk))
                        {
                            ret.Add(item);
                        }
                    });

                    result[size] = ret;
                }
            }

            return result;
        }

        /// <summary>
        /// Lists files in the user's photo folder written after the server's last upload time for
        /// this size, oldest first. For Raw, the ? patterns match GUID-shaped names, except the
        /// file named after Guid.Empty, followed by the same names with an underscore suffix. Each
        /// group is sorted on its own, so the combined list is not in full time order. Other sizes
        /// match "*.&lt;size&gt;.jpg" using the lowercased enum name.
        /// </summary>
        private static async Task<List<FileInfo>> GetPhotoList(DataSyncApi webApi, Guid UserId, PhotoSize size)
        {
            DateTime timestamp = await webApi.PhotoLastUploaded(UserId, size);
            new DataUtil(Config.DatabaseFilePath);
            var dir = new DirectoryInfo(new ImageManager(Config.UserFilePath(UserId)).PhotoDirPath);

            if (size == PhotoSize.Raw)
            {
                var fileList = dir.GetFiles(@"????????-????-????-????-????????????.jpg")
                    .Where(d => d.LastWriteTimeUtc > timestamp && d.Name != Guid.Empty + ".jpg")
                    .OrderBy(d => d.LastWriteTimeUtc);
                var movieFileList = dir.GetFiles(@"????????-????-????-????-????????????_*.jpg")
                    .Where(d => d.LastWriteTimeUtc > timestamp)
                    .OrderBy(d => d.LastWriteTimeUtc);

                var ret = fileList.ToList();
                movieFileList.ToList().ForEach(item => {
                    ret.Add(item);
                });

                return ret;
            }
            else
            {
                return dir.GetFiles("*." + size.ToString().ToLower() + ".jpg")
                    .Where(d => d.LastWriteTimeUtc > timestamp)
                    .OrderBy(d => d.LastWriteTimeUtc).ToList();
            }

 
        }

        /// <summary>
        /// Sends one file to the web API; the bool result drives PushPhoto's retry.
        /// </summary>
        private static async Task<bool> UploadPhoto(Guid UserId, PhotoSize Size, FileInfo SrcFile)
        {
            var webApi = new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey);

            return await webApi.UploadPhoto(UserId, Size, SrcFile);
        }

        private static async Task<bool> UploadDatabase(Guid UserId, DateTime DataTimestamp, FileInfo SrcFile)
        {
            var webApi = new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey);
            return await webApi.UploadDatabase(UserId, DataTimestamp, SrcFile);
        }

        /// <summary>
        /// Only HTTP 200 counts as success; any other status gives false.
        /// </summary>
        private static async Task<bool> SyncToServer(Guid UserId, DateTime LastUpDate)
        {
            var webApi = new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey);
            var response = await webApi.SyncClientToServer(UserId, LastUpDate);

            return response.StatusCode == HttpStatusCode.OK;
        }


        /// <summary>
        /// Writes the server's latest database for the user to ImportDatabaseFilePath, replacing
        /// any earlier file, and returns its FileInfo. Returns null when the API gives no stream,
        /// or on any exception, including a failed delete or copy.
        /// </summary>
        private static async Task<FileInfo> DownloadDatabase(Guid UserId)
        {
            try
            {
                var webApi = new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey);
                new DataUtil(Config.DatabaseFilePath);

                using (var stream = await webApi.DownloadLatestDatabase(UserId))
                {
                    if (stream == null)
                    {
                        return null;
                    }
                    // Seekable streams are rewound so the copy starts at the first byte;
                    // non-seekable streams are copied from their current position.
                    if (stream.CanSeek)
                    {
                        stream.Seek(0, SeekOrigin.Begin);
                    }
                    var fi = new System.IO.FileInfo(Config.ImportDatabaseFilePath);
                    if (fi.Exists)
                    {
                        fi.Delete();
                    }

                    using (var fileStream = fi.Create())
                    {
                        stream.CopyTo(fileStream);
                        fileStream.Close();
                    }

                    return fi;
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                return null;
            }

        }

    }

}
