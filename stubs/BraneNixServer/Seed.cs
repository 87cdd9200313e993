// Stand-in backend for the BraneNix Web API: the seed data (organizations, info list, request routes, admin notices) read from seed.json at start.
using System;
using System.Collections.Generic;
using System.IO;
using BraneNix.Lib.Client.Model;
using Newtonsoft.Json;

namespace BraneNixServer
{
    public class SeedData
    {
        public List<SeedOrganization> Organizations { get; set; } = new List<SeedOrganization>();
        public List<InfoModel> InfoList { get; set; } = new List<InfoModel>();
        public List<SeedRoute> RequestRoutes { get; set; } = new List<SeedRoute>();
        public List<SeedNotice> OrganizationNotifications { get; set; } = new List<SeedNotice>();

        /// <summary>Reads the file when it exists, otherwise starts empty.</summary>
        public static SeedData Load(string path)
        {
            if (path == null || !File.Exists(path))
            {
                Console.WriteLine($"[server] no seed file at {path}");
                return new SeedData();
            }
            return JsonConvert.DeserializeObject<SeedData>(File.ReadAllText(path)) ?? new SeedData();
        }
    }

    public class SeedOrganization
    {
        public Guid OrganizationId { get; set; }
        public string Name { get; set; }
        /// <summary>BraneNix.Lib.Core.OrganizationType; 999 (system) notices reach every user.</summary>
        public int Type { get; set; }
        public string ManageCode { get; set; }
        public string PassKey { get; set; }
        public bool AutonomyRole { get; set; }
        public bool HasLeader { get; set; }
        public int MaxMemberCount { get; set; }
        /// <summary>Applicants are assigned at once instead of waiting for an administrator.</summary>
        public bool AutoAssign { get; set; }
        /// <summary>Applicants with these addresses become leaders.</summary>
        public List<string> LeaderEmails { get; set; } = new List<string>();
    }

    public class SeedRoute : RequestRouteModel
    {
        public RequestExtentionScheme Enquete { get; set; }
    }

    public class SeedNotice
    {
        public Guid OrganizationId { get; set; }
        public DateTime Timestamp { get; set; }
        public string MessageFromName { get; set; }
        public string MessageFromEmail { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
    }
}
