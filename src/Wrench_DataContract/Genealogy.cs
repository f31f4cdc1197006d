using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.Genealogy
{
    /// <summary>Genealogy keys to create, import, update or remove.</summary>
    public class GenealogyRequest : BaseRequest
    {
        public List<GenealogyInfo> genealogy { get; set; }
    }

    /// <summary>
    /// One genealogy record: its id (GENO_KEY), the facility, the format whose settings make the
    /// keys, how many keys to make (QUANTITY), and the key text (GENEALOGY_KEY) to import or set.
    /// </summary>
    public class GenealogyInfo
    {
        public int? PROCESS_ID { get; set; }
        public long? GENO_KEY { get; set; }
        public long? FACILITY_ID { get; set; }
        public string GENEALOGY_FORMAT { get; set; }
        public int? QUANTITY { get; set; }
        public string GENEALOGY_KEY { get; set; }
    }

    /// <summary>Genealogies to copy to other facilities.</summary>
    public class GenealogyCopyRequest : BaseRequest
    {
        public List<GenealogyCopyInfo> genealogyCopy { get; set; }
    }

    /// <summary>Copies the genealogy GENO_KEY to the facility FACILITY_ID.</summary>
    public class GenealogyCopyInfo
    {
        public int? PROCESS_ID { get; set; }
        public long? GENO_KEY { get; set; }
        public long? FACILITY_ID { get; set; }
    }

    /// <summary>Genealogy settings to save.</summary>
    public class GenealogySettingsRequest : BaseRequest
    {
        public List<GenealogySettingsInfo> oGenoSettings { get; set; }
    }

    /// <summary>
    /// How a facility makes the keys of a format: PREFIX followed by a running number that starts
    /// at START_NUMBER, padded with zeros to SEQUENCE_LENGTH digits.
    /// </summary>
    public class GenealogySettingsInfo
    {
        public int? PROCESS_ID { get; set; }
        public long? FACILITY_ID { get; set; }
        public string GENEALOGY_FORMAT { get; set; }
        public string PREFIX { get; set; }
        public int? SEQUENCE_LENGTH { get; set; }
        public long? START_NUMBER { get; set; }
    }

    /// <summary>Facilities that take their genealogy settings from other facilities.</summary>
    public class GenealogyInheritOrExtendSettingsRequest : BaseRequest
    {
        public List<GenealogyInheritOrExtendSettingsInfo> oGenealogyInheritOrExtendSettings { get; set; }
    }

    /// <summary>
    /// FACILITY_ID takes the settings of SOURCE_FACILITY_ID: inherited, its settings become those
    /// of the source; extended (IS_EXTEND), it keeps its own and adds the formats it lacks.
    /// </summary>
    public class GenealogyInheritOrExtendSettingsInfo
    {
        public int? PROCESS_ID { get; set; }
        public long? SOURCE_FACILITY_ID { get; set; }
        public long? FACILITY_ID { get; set; }
        public bool? IS_EXTEND { get; set; }
    }
}
