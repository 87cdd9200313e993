/*
 * Describes one task step of a request route: its order and branch number within a route pattern,
 * an optional parent order and branch, the organization that carries it out, an optional root
 * organization, its task type, whether a specimen check is needed, a label and a disabled flag.
 */
using Newtonsoft.Json;
using System;

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// The parent order and branch are nullable, so a step that has none carries null rather than
    /// 0.
    /// </summary>
    public class RequestRouteModel
    {
        public RequestRouteModel()
        {

        }
        /// <summary>経路ID</summary>
        public Guid RoutePatternId { get; set; }
        /// <summary>タスク順番</summary>
        public int TaskOrder { get; set; }
        /// <summary>タスク枝番</summary>
        public int TaskBranchNo { get; set; }
        /// <summary>上位タスク順番</summary>
        public int? ParentTaskOrder { get; set; }
        /// <summary>上位タスク枝番</summary>
        public int? ParentTaskBranchNo { get; set; }
        /// <summary>実施組織ID</summary>
        public Guid ResponsibleOrganization { get; set; }
        /// <summary>47ラウンド組織(県）ID</summary>        
        public Guid? RootOrganization { get; set; }
        /// <summary>タスクタイプ(1: 都道府県, 2: 市町村, 3:業者)</summary>
        public int TaskType { get; set; }
        /// <summary>検体確認の要否</summary>
        public bool RequireSpecimenCheck { get; set; }
        /// <summary>タスク名</summary>
        public string Label { get; set; }
        /// <summary>タスク無効</summary>
        public bool IsDisabled { get; set; }
    }

}
