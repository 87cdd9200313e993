// Stand-in backend for the BraneNix Web API: the in-memory state (accounts, devices, keys, mails, organizations, notices, bonus requests, uploads).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Newtonsoft.Json.Linq;

namespace BraneNixServer
{
    public class Account
    {
        public Guid UserId { get; set; }
        public string Email { get; set; }
        public string Nickname { get; set; }
        public string RealName { get; set; }
        public byte[] Salt { get; set; }
        public byte[] Hash { get; set; }
        /// <summary>The one device allowed to use this account; null when logged out everywhere.</summary>
        public string DeviceId { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public DateTime? LastLoginTime { get; set; }
        public DateTime? AgreeDateTime { get; set; }
        public DateTime? AgreeOrganizDateTime { get; set; }
    }

    public class Mail
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>The link in the mail (branenix://...), or null.</summary>
        public string Link { get; set; }
        public string Key { get; set; }
    }

    public class Organization : SeedOrganization
    {
        public DateTime CreatedTime { get; set; }
    }

    public class Member
    {
        public Guid OrganizationId { get; set; }
        public Guid UserId { get; set; }
        public byte RoleFlg { get; set; }
        public int Order { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastUpdatedTime { get; set; }
    }

    /// <summary>One notice; team notices and organization notices share the list (GroupId is the team or organization).</summary>
    public class Notice
    {
        public Guid GroupId { get; set; }
        public DateTime Timestamp { get; set; }
        public Guid MessageFrom { get; set; }
        public string MessageFromName { get; set; }
        public string MessageFromEmail { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public HashSet<Guid> ReadBy { get; } = new HashSet<Guid>();
    }

    public class BonusRequest
    {
        public Guid RequestId { get; set; }
        public Guid UserId { get; set; }
        public Guid TeamId { get; set; }
        public Guid DiaryId { get; set; }
        public BonusRequestStatus Status { get; set; }
        public string Message { get; set; }
        public string Serial { get; set; }
        public Guid UpdateUserId { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public DateTime? SampleCheckedDate { get; set; }
        /// <summary>The route it was sent on (TeamId is the route's responsible organization); empty for /Bonus/SendRequest.</summary>
        public Guid RoutePatternId { get; set; }
        public int TaskBranchNo { get; set; }
        public Guid RootOrganization { get; set; }
        public string QRCode { get; set; }
        /// <summary>The questionnaire answers sent with it.</summary>
        public List<RequestExtentionScheme.Section> Answers { get; set; } = new List<RequestExtentionScheme.Section>();
        /// <summary>The diary as it was in the user's uploaded data when sent.</summary>
        public DiaryModel Diary { get; set; }
        public bool ReapplyState { get; set; }
        /// <summary>Users who have seen the latest change.</summary>
        public HashSet<Guid> ReadBy { get; } = new HashSet<Guid>();
    }

    public class StoredFile
    {
        public byte[] Bytes { get; set; }
        public DateTime LastUpdatedUtc { get; set; }
        public PhotoSize Size { get; set; }
        public string Name { get; set; }
    }

    public class UserData
    {
        public byte[] Database { get; set; }
        public DateTime DatabaseUpdatedUtc { get; set; } = DateTime.MinValue;
        public DateTime? LastSyncUtc { get; set; }
        public List<Guid> LastSyncWorkDiaryIds { get; set; } = new List<Guid>();
        /// <summary>Photos by file name (e.g. "ID.jpg", "ID_1.jpg", "ID.m.jpg").</summary>
        public Dictionary<string, StoredFile> Photos { get; } = new Dictionary<string, StoredFile>(StringComparer.OrdinalIgnoreCase);
    }

    public class ServerStore
    {
        /// <summary>Every request runs under this lock.</summary>
        public readonly object Gate = new object();
        public string ApiKey { get; set; }
        public SeedData Seed { get; }
        public List<Account> Accounts { get; } = new List<Account>();
        public List<Mail> Mails { get; } = new List<Mail>();
        /// <summary>Pending registrations by six-digit key.</summary>
        public Dictionary<string, (string Nickname, string Email)> Registrations { get; } = new Dictionary<string, (string, string)>();
        public Dictionary<string, Guid> PasswordResets { get; } = new Dictionary<string, Guid>();
        public Dictionary<string, (Guid UserId, string Email)> EmailChanges { get; } = new Dictionary<string, (Guid, string)>();
        public List<Organization> Organizations { get; } = new List<Organization>();
        public List<Member> Members { get; } = new List<Member>();
        public List<Notice> Notices { get; } = new List<Notice>();
        public List<BonusRequest> Requests { get; } = new List<BonusRequest>();
        public Dictionary<Guid, UserData> Data { get; } = new Dictionary<Guid, UserData>();
        /// <summary>Set traps (DiarySetTrapModel JSON) by DiaryId, work diaries (TrapWorkDiaryModel JSON) by WorkDiaryId.</summary>
        public Dictionary<Guid, JObject> SetTraps { get; } = new Dictionary<Guid, JObject>();
        public HashSet<Guid> EverLinked { get; } = new HashSet<Guid>();
        public Dictionary<Guid, JObject> WorkDiaries { get; } = new Dictionary<Guid, JObject>();
        int serialNo;
        readonly Random random = new Random();

        public ServerStore(SeedData seed, string apiKey)
        {
            Seed = seed;
            ApiKey = apiKey;
            foreach (var o in seed.Organizations)
            {
                Organizations.Add(new Organization
                {
                    OrganizationId = o.OrganizationId, Name = o.Name, Type = o.Type, ManageCode = o.ManageCode, PassKey = o.PassKey,
                    AutonomyRole = o.AutonomyRole, HasLeader = o.HasLeader, MaxMemberCount = o.MaxMemberCount,
                    AutoAssign = o.AutoAssign, LeaderEmails = o.LeaderEmails ?? new List<string>(), CreatedTime = DateTime.UtcNow
                });
            }
            foreach (var n in seed.OrganizationNotifications)
            {
                Notices.Add(new Notice
                {
                    GroupId = n.OrganizationId, Timestamp = AsUtc(n.Timestamp), MessageFromName = n.MessageFromName,
                    MessageFromEmail = n.MessageFromEmail, Title = n.Title, Body = n.Body
                });
            }
        }

        // ---- accounts ----

        public Account FindByEmail(string email) =>
            Accounts.FirstOrDefault(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        public Account Find(Guid userId) => Accounts.FirstOrDefault(a => a.UserId == userId);

        public static void SetPassword(Account a, string password)
        {
            a.Salt = RandomNumberGenerator.GetBytes(16);
            a.Hash = Hash(password, a.Salt);
        }

        public static bool CheckPassword(Account a, string password) =>
            password != null && CryptographicOperations.FixedTimeEquals(a.Hash, Hash(password, a.Salt));

        static byte[] Hash(string password, byte[] salt) =>
            Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, 10000, HashAlgorithmName.SHA256, 32);

        /// <summary>A new six-digit key not used by the given table.</summary>
        public string NewKey<T>(Dictionary<string, T> table)
        {
            string key;
            do { key = random.Next(0, 1000000).ToString("D6"); } while (table.ContainsKey(key));
            return key;
        }

        /// <summary>The link carries the key as a GUID whose last six digits are the key, as the app's screens read it.</summary>
        public static string LinkKey(string key) => Guid.Empty.ToString().Substring(0, 30) + key;

        /// <summary>Accepts the six digits, the link form or the "N" form the app posts.</summary>
        public static string NormalizeKey(string key)
        {
            var s = (key ?? "").Replace("-", "").Trim();
            return s.Length > 6 && s.Substring(0, s.Length - 6).All(c => c == '0') ? s.Substring(s.Length - 6) : s;
        }

        public void SendMail(string to, string subject, string body, string link = null, string key = null)
        {
            var mail = new Mail { To = to, Subject = subject, Body = body, Link = link, Key = key };
            Mails.Add(mail);
            Console.WriteLine($"[mail] To: {to}");
            Console.WriteLine($"[mail] Subject: {subject}");
            foreach (var line in body.TrimEnd('\n').Split('\n'))
            {
                Console.WriteLine($"[mail] {line}");
            }
            if (link != null)
            {
                Console.WriteLine($"[mail] {link}");
            }
        }

        /// <summary>The last mail sent to an address, or null.</summary>
        public Mail LastMail(string address)
        {
            lock (Gate)
            {
                return Mails.LastOrDefault(m => string.Equals(m.To, address, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>Times without a zone count as UTC (the clients send UTC or local times with an offset).</summary>
        public static DateTime AsUtc(DateTime d) => d.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(d, DateTimeKind.Utc) : d.ToUniversalTime();

        // ---- organizations ----

        public Organization Org(Guid id) => Organizations.FirstOrDefault(o => o.OrganizationId == id);

        public IEnumerable<Member> MembershipsOf(Guid userId) => Members.Where(m => m.UserId == userId && m.RoleFlg != (byte)MemberRoleType.Cansel);

        public bool IsLeader(Guid userId, Guid orgId) =>
            Members.Any(m => m.UserId == userId && m.OrganizationId == orgId && m.RoleFlg >= (byte)MemberRoleType.Leader);

        public byte RoleOf(Guid userId) => MembershipsOf(userId).Select(m => m.RoleFlg).DefaultIfEmpty((byte)0).Max();

        /// <summary>Self plus the assigned members of every organization where the user is assigned.</summary>
        public List<Guid> LinkedUsers(Guid userId)
        {
            var orgs = MembershipsOf(userId).Where(m => m.RoleFlg >= (byte)MemberRoleType.Assign).Select(m => m.OrganizationId).ToHashSet();
            var users = Members.Where(m => orgs.Contains(m.OrganizationId) && m.RoleFlg >= (byte)MemberRoleType.Assign).Select(m => m.UserId);
            return new[] { userId }.Concat(users).Distinct().ToList();
        }

        /// <summary>What an administrator does on the web console: sets a member's role (adds the member if needed).</summary>
        public void SetMemberRole(Guid organizationId, Guid userId, MemberRoleType role)
        {
            lock (Gate)
            {
                var m = Members.FirstOrDefault(x => x.OrganizationId == organizationId && x.UserId == userId);
                if (m == null)
                {
                    m = new Member { OrganizationId = organizationId, UserId = userId, CreatedTime = DateTime.UtcNow, Order = Members.Count + 1 };
                    Members.Add(m);
                }
                m.RoleFlg = (byte)role;
                m.LastUpdatedTime = DateTime.UtcNow;
            }
        }

        // ---- bonus requests ----

        public string NextSerial() => $"{DateTime.UtcNow:yyyy}{++serialNo:D6}";

        public static readonly BonusRequestStatus[] Active =
        {
            BonusRequestStatus.FirstWaiting, BonusRequestStatus.FirstPassed, BonusRequestStatus.FinelWating,
            BonusRequestStatus.FinalPassed, BonusRequestStatus.PaidUp
        };

        /// <summary>The next state of an action, or null when the state does not allow it.</summary>
        public static BonusRequestStatus? Next(BonusRequestStatus s, string action)
        {
            bool open = s == BonusRequestStatus.FirstWaiting || s == BonusRequestStatus.FirstPassed || s == BonusRequestStatus.FinelWating;
            switch (action)
            {
                case "Pass":
                    if (s == BonusRequestStatus.FirstWaiting) return BonusRequestStatus.FinelWating;
                    if (s == BonusRequestStatus.FirstPassed || s == BonusRequestStatus.FinelWating) return BonusRequestStatus.FinalPassed;
                    if (s == BonusRequestStatus.FinalPassed) return BonusRequestStatus.PaidUp;
                    return null;
                case "CheckSample":
                    return open ? s : null;
                case "Return":
                    return open ? BonusRequestStatus.Return : null;
                case "Cancel":
                    return s != BonusRequestStatus.PaidUp && s != BonusRequestStatus.Cancel ? BonusRequestStatus.Cancel : null;
                case "Resend":
                    return s == BonusRequestStatus.Return ? BonusRequestStatus.FirstWaiting : null;
            }
            return null;
        }

        // ---- uploads ----

        public UserData DataOf(Guid userId)
        {
            if (!Data.TryGetValue(userId, out var d))
            {
                Data[userId] = d = new UserData();
            }
            return d;
        }

        /// <summary>The stored file of a photo id and size (raw: "ID.jpg"; others: "ID.s.jpg").</summary>
        public static string PhotoName(Guid photoId, PhotoSize size) =>
            size == PhotoSize.Raw ? $"{photoId}.jpg" : $"{photoId}.{size.ToString().ToLower()}.jpg";
    }
}
