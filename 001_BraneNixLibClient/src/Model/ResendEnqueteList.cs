/*
 * Pairs a form scheme with the organization, route pattern, root organization, branch number and
 * serial it is sent for.
 */
using System;
using System.Collections.Generic;

namespace BraneNix.Lib.Client.Model
{
	public class ResendEnqueteList
	{
		/// <summary>organizationId</summary>
		public Guid organizationId { get; set; }
		/// <summary>routePatternId</summary>
		public Guid routePatternId { get; set; }
		/// <summary>RootOrganization</summary>
		public Guid RootOrganization { get; set; }
		/// <summary>TaskBranchNo</summary>
		public int TaskBranchNo { get; set; }
		/// <summary>Serial</summary>
		public string Serial { get; set; }
    	/// <summary>enqueteData</summary>
        public RequestExtentionScheme enqueteData { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
        public ResendEnqueteList()
        {
            // SectionList is set right after creating the scheme because the parameterless scheme
            // constructor leaves it null. The ids start as Guid.Empty, the branch number as 0 and
            // Serial as empty.
            this.enqueteData = new RequestExtentionScheme();
            this.enqueteData.SectionList = new List<RequestExtentionScheme.Section>();
            this.organizationId = System.Guid.Empty;
            this.routePatternId = System.Guid.Empty;
            this.RootOrganization = System.Guid.Empty;
            this.TaskBranchNo = default(int);
            this.Serial = "";
        }

    }
}
