/*
 * Moves work diary, trap and photo data plus whole database files between this client and the
 * server's DataSync and Organization endpoints. Each method serializes a small argument class or
 * anonymous object to JSON, or builds a multipart form for file uploads, and adds the access key
 * header to that content before posting to BaseUrl plus a fixed route. Results come back in
 * different forms: raw body text, a timestamp read from a TimeStampModel body, a bool parsed from
 * the body, a stream, or only a success flag. Unlike the Bonus client, most methods here do not
 * check the status code before reading the body. One static HttpClient is shared by all instances
 * of this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Newtonsoft.Json;

namespace BraneNix.Lib.Client.WebApi
{
    public class DataSyncApi
    {
        const string Header = "BRANENIX-ACCESS-KEY";
        string BaseUrl;
        string ApiKey;
        /// <summary>
        /// Static, so one client serves every DataSyncApi instance. The first constructor creates
        /// it, and each call supplies its own URL and key header.
        /// </summary>
        static HttpClient client;

        public DataSyncApi(string BaseUrl, string ApiKey)
        {
            this.BaseUrl = BaseUrl;
            this.ApiKey = ApiKey;
            if (client == null)
            {
                client = new HttpClient();
            }
        }

        /// <summary>
        /// Base argument shape. PhotoArgs and DatabaseArgs extend it, so their JSON always includes
        /// UserId and Size as well.
        /// </summary>
        public class UserArgs
        {
            public Guid UserId { get; set; }
            public PhotoSize Size { get; set; }
        }

        /// <summary>
        /// Body for SyncClientToServer. WorkDiaryIdList is sent as a JSON array.
        /// </summary>
        public class UserLastUpDateArgs
        {
            public Guid UserId { get; set; }
            public DateTime LastUpDate { get; set; }
            public List<Guid> WorkDiaryIdList { get; set; }
        }

        /// <summary>
        /// Pairs one diary with the time taken from TimeUtil.JstNow at the moment of upload.
        /// </summary>
        public class WorkDiaryArgs
        {
            public TrapWorkDiaryModel WorkDiary { get; set; }
            public DateTime Time { get; set; }
        }

        public class WorkDiaryListArgs
        {
            public List<TrapWorkDiaryModel> WorkDiaryList { get; set; }
            public DateTime Time { get; set; }
        }


        /// <summary>
        /// 経路情報登録
        /// </summary>
        /// <param name="WorkDiary"></param>
        /// <returns></returns>
        public async Task<string> LinkWorkDiaryUpload(TrapWorkDiaryModel WorkDiary)
        {
            // The timestamp is taken here, on the client, just before posting, and is sent
            // alongside the diary.
            var CreateTime = TimeUtil.JstNow();
            var obj = new WorkDiaryArgs()
            {
                WorkDiary = WorkDiary,
                Time = CreateTime
            };
            var content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            // The reply body text is returned whatever the status code, so an error page or error
            // JSON comes back as an ordinary string.
            return (await client.PostAsync(BaseUrl + "/DataSync/UploadWorkDiary", content)).Content.ReadAsStringAsync().Result;
        }


        /// <summary>
        /// 経路情報登録
        /// </summary>
        /// <param name="WorkDiaryList"></param>
        /// <returns></returns>
        public async Task<string> LinkWorkDiaryUploadList(List<TrapWorkDiaryModel> WorkDiaryList)
        {
            // Batch form of LinkWorkDiaryUpload. The whole list shares one timestamp taken here.
            var CreateTime = TimeUtil.JstNow();
            var obj = new WorkDiaryListArgs()
            {
                WorkDiaryList = WorkDiaryList,
                Time = CreateTime
            };
            var content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            return (await client.PostAsync(BaseUrl + "/DataSync/UploadWorkDiaryList", content)).Content.ReadAsStringAsync().Result;
        }


        public class SetTrapArgs
        {
            public DiarySetTrapModel SetTrap { get; set; }
        }
        /// <summary>
        ///  罠配置情報登録
        /// </summary>
        /// <param name="SetTrap"></param>
        /// <returns></returns>
        public async Task<string> LinkSetTrapUpload(DiarySetTrapModel SetTrap)
        {
            // Unlike the diary uploads, no timestamp is added; only the wrapped model is sent.
            var obj = new SetTrapArgs()
            {
                SetTrap = SetTrap
            };

            var content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            // As with the diary uploads, the body text is returned without a status check.
            return (await client.PostAsync(BaseUrl + "/DataSync/UploadTrapSetModel", content)).Content.ReadAsStringAsync().Result;
        }


        public class TrapSetArg
        {
            public Guid UserId { get; set; }
            public Guid DiaryId { get; set; }
            public bool IsRemoved { get; set; }
            public bool IsLink { get; set; }
            public DateTime? DeletedTime { get; set; }
            public DateTime UpdateTime { get; set; }
        }




        /// <summary>
        /// Reply shape for the timestamp endpoints. The parameterless constructor lets Newtonsoft
        /// create it during deserialization.
        /// </summary>
        public class TimeStampModel
        {
            public TimeStampModel()
            {

            }

            public TimeStampModel(DateTime Time)
            {
                this.Time = Time;
            }

            public DateTime Time { get; set; }
        }
        /// <summary>
        /// Reads the reply as a TimeStampModel and returns its Time. If the JSON has no Time key,
        /// DateTime.MinValue is returned.
        /// </summary>
        public async Task<DateTime> PhotoLastUploaded(Guid UserId, PhotoSize Size)
        {
            var content = new StringContent(JsonConvert.SerializeObject(new UserArgs() { UserId = UserId, Size = Size }), Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            var result = (await client.PostAsync(BaseUrl + "/DataSync/PhotoLastUploaded", content)).Content.ReadAsStringAsync().Result;

            // A body of the JSON literal null makes DeserializeObject return null, and reading
            // Time then throws NullReferenceException.
            return JsonConvert.DeserializeObject<TimeStampModel>(result).Time;
        }

        public async Task<DateTime> PhotoReLoad(Guid UserId)
        {
            // Size is not set, so the enum's default value, the one equal to zero, is sent.
            var content = new StringContent(JsonConvert.SerializeObject(new UserArgs() { UserId = UserId }), Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            var result = (await client.PostAsync(BaseUrl + "/DataSync/PhotoReLoad", content)).Content.ReadAsStringAsync().Result;

            return JsonConvert.DeserializeObject<TimeStampModel>(result).Time;
        }





        public async Task<DateTime> DataLastUploaded(Guid UserId)
        {
            // Sends only UserId. The reply is read the same way as in PhotoLastUploaded.
            var content = new StringContent(JsonConvert.SerializeObject(new { UserId = UserId }), Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            var result = (await client.PostAsync(BaseUrl + "/DataSync/DataLastUploaded", content)).Content.ReadAsStringAsync().Result;

            return JsonConvert.DeserializeObject<TimeStampModel>(result).Time;
        }

        public async Task<HttpResponseMessage> SyncClientToServer(Guid UserId, DateTime LastUpDate, List<Guid> WorkDiaryIdList = null)
        {
            // A null list is replaced with an empty one, so the server receives [] rather than
            // null.
            WorkDiaryIdList = WorkDiaryIdList ?? new List<Guid>();
            var content = new StringContent(JsonConvert.SerializeObject(new UserLastUpDateArgs()
            {
                UserId = UserId,
                LastUpDate = LastUpDate,
                WorkDiaryIdList = WorkDiaryIdList,
            }), Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            // The raw response is returned for the caller to check.
            return await client.PostAsync(BaseUrl + "/DataSync/SyncClientToServer", content);
        }

        public async Task<UserLinkModel> GetUserLinkInfo(Guid UserId)
        {
            var content = new StringContent(JsonConvert.SerializeObject(new { UserId = UserId }), Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);

            var result = new UserLinkModel();
            // This goes to the Organization route rather than DataSync.
            var responseMessage = await client.PostAsync(BaseUrl + "/Organization/UserRoleInfo", content);

            if (responseMessage.StatusCode == HttpStatusCode.OK)
            {
                // On any status other than 200, the caller gets the freshly constructed
                // UserLinkModel from the line above instead of an exception.
                result = UserLinkModel.Deserialize(await responseMessage.Content.ReadAsStringAsync());
            }
            return result;
        }

        /// <summary>
        /// Metadata sent as the "Args" part of the multipart uploads.
        /// </summary>
        public class UploadFileModel
        {
            public Guid UserId { get; set; }
            public PhotoSize Size { get; set; }
            public DateTime LastUpdatedUtc { get; set; }
        }

        /// <summary>
        /// Returns true only on status 200. Any exception, such as a missing file or a network
        /// failure, is caught below and turned into false.
        /// </summary>
        public async Task<bool> UploadPhoto(Guid UserId, PhotoSize Size, FileInfo File)
        {
            try
            {
                var form = new MultipartFormDataContent();
                var Args = new StringContent(JsonConvert.SerializeObject(new UploadFileModel()
                {
                    UserId = UserId,
                    Size = Size,
                    LastUpdatedUtc = File.LastWriteTimeUtc
                }), Encoding.UTF8, "application/json");

                form.Add(Args, "Args");
                // The file is opened for reading here and streamed as the "File" part, using the
                // file's name as the part's file name.
                var strmCont = new System.Net.Http.StreamContent(File.OpenRead());
                form.Add(strmCont, "File", File.Name);
                // The key header goes on the multipart content itself, because the form is what
                // gets posted.
                form.Headers.Add(Header, ApiKey);
                if ((await client.PostAsync(BaseUrl + "/DataSync/UploadPhoto", form)).StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike UploadPhoto, this has no try/catch, so file and network errors reach the caller.
        /// LastUpdatedUtc comes from the caller's DataTimestamp, not from the file, and Size is
        /// left at its default.
        /// </summary>
        public async Task<bool> UploadDatabase(Guid UserId, DateTime DataTimestamp, FileInfo File)
        {
            var form = new MultipartFormDataContent();
            var Args = new StringContent(JsonConvert.SerializeObject(new UploadFileModel()
            {
                UserId = UserId,
                LastUpdatedUtc = DataTimestamp
            }), Encoding.UTF8, "application/json");

            form.Add(Args, "Args");
            var strmCont = new System.Net.Http.StreamContent(File.OpenRead());
            form.Add(strmCont, "File", File.Name);
            form.Headers.Add(Header, ApiKey);
            return (await client.PostAsync(BaseUrl + "/DataSync/UploadDatabase", form)).StatusCode == HttpStatusCode.OK;
        }

        public class BoolResult
        {
            public bool Result { get; set; }
        }

        /// <summary>
        /// Adds a photo id and time on top of UserId and Size.
        /// </summary>
        public class PhotoArgs : UserArgs
        {
            public Guid PhotoId { get; set; }
            public DateTime LastUpdatedUtc { get; set; }
        }

        /// <summary>
        /// Adds a time on top of UserId and Size. Size is never set by the callers shown here, so
        /// it goes out as its default value.
        /// </summary>
        public class DatabaseArgs : UserArgs
        {
            public DateTime LastUpdatedUtc { get; set; }
        }

        /// <summary>
        /// LastUpdatedUtc is left at its default in this request.
        /// </summary>
        public async Task<bool> FetchPhoto(Guid UserId, Guid PhotoId, PhotoSize Size)
        {
            var Args = new StringContent(JsonConvert.SerializeObject(new PhotoArgs()
            {
                UserId = UserId,
                Size = Size,
                PhotoId = PhotoId
            }), Encoding.UTF8, "application/json");
            Args.Headers.Add(Header, ApiKey);
            var responseMessage = await client.PostAsync(BaseUrl + "/DataSync/FetchPhoto", Args);

            // The body must be true or false (case-insensitive, surrounding whitespace allowed).
            // Anything else, including a JSON-quoted "true", throws FormatException. The status
            // code is not checked first.
            return bool.Parse(responseMessage.Content.ReadAsStringAsync().Result);
        }

        public async Task<bool> FetchDatabase(Guid UserId, DateTime LastUpdatedUtc)
        {
            var Args = new StringContent(JsonConvert.SerializeObject(new DatabaseArgs()
            {
                UserId = UserId,
                LastUpdatedUtc = LastUpdatedUtc
            }), Encoding.UTF8, "application/json");
            Args.Headers.Add(Header, ApiKey);
            var responseMessage = await client.PostAsync(BaseUrl + "/DataSync/FetchDatabase", Args);

            // Parsed the same way as in FetchPhoto.
            return bool.Parse(responseMessage.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Returns the photo bytes as a stream on status 200 and null on any other status. The
        /// caller owns and disposes the stream.
        /// </summary>
        public async Task<Stream> DownloadPhoto(Guid UserId, Guid PhotoId, PhotoSize Size)
        {
            var Args = new StringContent(JsonConvert.SerializeObject(new PhotoArgs()
            {
                UserId = UserId,
                PhotoId = PhotoId,
                Size = Size
            }), Encoding.UTF8, "application/json");
            Args.Headers.Add(Header, ApiKey);
            var responseMessage = await client.PostAsync(BaseUrl + "/DataSync/DownloadPhoto", Args);

            if (responseMessage.StatusCode == HttpStatusCode.OK)
            {
                var Stream = await responseMessage.Content.ReadAsStreamAsync();
                // The stream is rewound so the caller reads from the first byte.
                Stream.Seek(0, SeekOrigin.Begin);
                return Stream;
            }
            else
            {
                return null;
            }
        }

        public async Task<Stream> DownloadLatestDatabase(Guid UserId)
        {
            // The current UTC time is sent as LastUpdatedUtc, so every call carries a fresh value.
            var Args = new StringContent(JsonConvert.SerializeObject(new DatabaseArgs()
            {
                UserId = UserId,
                LastUpdatedUtc = DateTime.UtcNow
            }), Encoding.UTF8, "application/json");
            Args.Headers.Add(Header, ApiKey);
            var responseMessage = await client.PostAsync(BaseUrl + "/DataSync/DownloadLatestDatabase", Args);

            if (responseMessage.StatusCode == HttpStatusCode.OK)
            {
                var Stream = await responseMessage.Content.ReadAsStreamAsync();
                Stream.Seek(0, SeekOrigin.Begin);
                return Stream;
            }
            else
            {
                return null;
            }
        }
    }
}
