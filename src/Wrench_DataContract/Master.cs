using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.Master
{
    /// <summary>Users to disable, one per process.</summary>
    public class DisableUserRequest : BaseRequest
    {
        public List<DisableUserItem> disableUser { get; set; }
    }

    /// <summary>The user that one process disables.</summary>
    public class DisableUserItem
    {
        public int? PROCESS_ID { get; set; }
        public long? USER_ID { get; set; }
    }

    /// <summary>User profiles to store, one per process.</summary>
    public class UserProfileRequest : BaseRequest
    {
        public List<UserProfileItem> oUserProfile { get; set; }
    }

    /// <summary>The profile of a user (the session's user when USER_ID is empty); a field left empty keeps its value.</summary>
    public class UserProfileItem
    {
        public int? PROCESS_ID { get; set; }
        public long? USER_ID { get; set; }
        public string FIRST_NAME { get; set; }
        public string LAST_NAME { get; set; }
        public string EMAIL { get; set; }
        public string MOBILE_NUMBER { get; set; }
        public string DESIGNATION { get; set; }
    }

    /// <summary>Meeting types to create, update or remove, one per process.</summary>
    public class MeetingTypeRequest : BaseRequest
    {
        public List<MeetingTypeMasterItem> meetingTypeMaster { get; set; }
    }

    /// <summary>A meeting type; a create puts the new id in MEETING_TYPE_ID.</summary>
    public class MeetingTypeMasterItem
    {
        public int? PROCESS_ID { get; set; }
        public long? MEETING_TYPE_ID { get; set; }
        public string MEETING_TYPE_NAME { get; set; }
        public string DESCRIPTION { get; set; }
    }

    /// <summary>Origins whose sub-origins are set, one per process.</summary>
    public class OriginSubOriginLinkRequest : BaseRequest
    {
        public List<OriginItem> origin { get; set; }
    }

    /// <summary>An origin and the whole set of sub-origins linked to it.</summary>
    public class OriginItem
    {
        public int? PROCESS_ID { get; set; }
        public long? ORIGIN_ID { get; set; }
        public List<long> SUB_ORIGIN_IDS { get; set; }
    }

    /// <summary>RFI types to create, update or remove, one per process.</summary>
    public class RFITypeMasterRequest : BaseRequest
    {
        public List<RFITypeItem> rfiTypes { get; set; }
    }

    /// <summary>One process's RFI type.</summary>
    public class RFITypeItem
    {
        public int? PROCESS_ID { get; set; }
        public RFITypeDetails rfiTypeDetails { get; set; }
    }

    /// <summary>An RFI type; a create puts the new id in RFI_TYPE_ID.</summary>
    public class RFITypeDetails
    {
        public long? RFI_TYPE_ID { get; set; }
        public string RFI_TYPE_NAME { get; set; }
        public string DESCRIPTION { get; set; }
    }

    /// <summary>Predefined lists of values to change, one list per process.</summary>
    public class BlockMasterRequest : BaseRequest
    {
        public List<BlockMasterItem> blockMaster { get; set; }
    }

    /// <summary>A predefined list of values, by name, and the entries to add, change or remove in it.</summary>
    public class BlockMasterItem
    {
        public int? PROCESS_ID { get; set; }
        public string LIST_NAME { get; set; }
        public List<PredefinedLovItem> predefinedLov { get; set; }
    }

    /// <summary>One entry of a list; OPERATION_ID is CEnumerator.Operation (Create, Update, Remove).</summary>
    public class PredefinedLovItem
    {
        public int? OPERATION_ID { get; set; }
        public long? LOV_ID { get; set; }
        public string LOV_VALUE { get; set; }
    }
}
