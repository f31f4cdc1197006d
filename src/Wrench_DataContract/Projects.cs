using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.Projects
{
    #region Order prequalification templates
    /// <summary>Prequalification templates to attach to orders or detach from them.</summary>
    public class OrderPrequalificationTemplateRequest : BaseRequest
    {
        public List<OrderPrequalificationTemplate> orderPrequalificationTemplate { get; set; }
    }

    /// <summary>
    /// A published prequalification (PREQUALIFICATION_ID) attached to an order; OPERATION_ID 3
    /// (Remove) detaches it.
    /// </summary>
    public class OrderPrequalificationTemplate
    {
        public int? PROCESS_ID { get; set; }
        public int? OPERATION_ID { get; set; }
        public long? ORDER_ID { get; set; }
        public long? PREQUALIFICATION_ID { get; set; }
    }
    #endregion

    #region Order specialisations
    /// <summary>Order specialisations to create (no id) or update.</summary>
    public class SpecialisationRequest : BaseRequest
    {
        public List<Specialisation> specialisations { get; set; }
    }

    /// <summary>One specialisation of the request, a process of its own.</summary>
    public class Specialisation
    {
        public int? PROCESS_ID { get; set; }
        public SpecialisationDetails specialisationDetails { get; set; }
    }

    /// <summary>
    /// A specialisation of an order, with the user role responsible for it and the area usage it
    /// covers (entries of the lists GetOrderUserRoles and GetOrderAreaUsage); a create puts the new
    /// id in ORDER_SPECIALISATION_ID.
    /// </summary>
    public class SpecialisationDetails
    {
        public long? ORDER_SPECIALISATION_ID { get; set; }
        public long? ORDER_ID { get; set; }
        public string SPECIALISATION_NAME { get; set; }
        public long? USER_ROLE_ID { get; set; }
        public long? AREA_USAGE_ID { get; set; }
    }
    #endregion

    #region Project RFI types
    /// <summary>RFI types to set on projects or take off them.</summary>
    public class ProjectRFITypeRequest : BaseRequest
    {
        public List<ProjectRFIType> projectRFITypes { get; set; }
    }

    /// <summary>One RFI type of a project, a process of its own; OPERATION_ID 3 (Remove) takes it off the project.</summary>
    public class ProjectRFIType
    {
        public int? PROCESS_ID { get; set; }
        public int? OPERATION_ID { get; set; }
        public ProjectRFITypeDetails RFITypeDetails { get; set; }
    }

    /// <summary>
    /// An RFI type of the master (RFI_TYPE_ID) that a project uses, and the users who coordinate
    /// the project's RFIs of that type (COORDINATORS, user ids; when given, they replace the
    /// type's coordinators).
    /// </summary>
    public class ProjectRFITypeDetails
    {
        public long? PROJECT_ID { get; set; }
        public long? RFI_TYPE_ID { get; set; }
        public List<long> COORDINATORS { get; set; }
    }
    #endregion
}
