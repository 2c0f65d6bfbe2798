/*
 * Entities that the services only carry over WCF; no code here reads their columns.
 */
namespace Talrelia.Data
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Serializable allows binary serialisation. DataContract with IsReference keeps object
    /// identity over WCF, so an instance shared within a graph is written once and referenced after
    /// that.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    public class Agenda : EntityBase
    {
        /// <summary>
        /// EntityBase declares no data members, so an Agenda crosses WCF carrying only this id.
        /// </summary>
        [DataMember()]
        public int AgendaId { get; set; }
    }

    /// <summary>
    /// This class has no data members, so WCF carries only its identity within the graph, and the
    /// same holds for the empty entities below.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    public class AudioAction : EntityBase
    {
    }

    [Serializable()]
    [DataContract(IsReference=true)]
    public class AudioOptionDefault : EntityBase
    {
    }

    [Serializable()]
    [DataContract(IsReference=true)]
    public class VoteOptionDefault : EntityBase
    {
    }

    [Serializable()]
    [DataContract(IsReference=true)]
    public class FundraiserAction : EntityBase
    {
    }

    [Serializable()]
    [DataContract(IsReference=true)]
    public class FundraiserItem : EntityBase
    {
    }

    [Serializable()]
    [DataContract(IsReference=true)]
    public class ItemPicture : EntityBase
    {
    }

    [Serializable()]
    [DataContract(IsReference=true)]
    public class Category : EntityBase
    {
    }

    [Serializable()]
    [DataContract(IsReference=true)]
    public class WatchListItem : EntityBase
    {
    }

    [Serializable()]
    [DataContract(IsReference=true)]
    public class DatabaseCompatibility : EntityBase
    {
    }

    /// <summary>
    /// A value band of a value question.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    public class ValueBand : EntityBase
    {
        /// <summary>
        /// Ties the band to its value question. BandNo numbers the bands within that question.
        /// </summary>
        [DataMember()]
        public int QuestionId { get; set; }
        [DataMember()]
        public int BandNo { get; set; }
        /// <summary>
        /// Decimal bounds. Nothing here checks that MinValue is at most MaxValue or that bands do
        /// not overlap.
        /// </summary>
        [DataMember()]
        public decimal MinValue { get; set; }
        [DataMember()]
        public decimal MaxValue { get; set; }
    }
}
