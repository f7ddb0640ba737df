using DalneTec.Common;
using DalneTec.DALTATO.Common;
using System;
using System.Xml.Linq;

namespace DalneTec.Tags.DataLogging {
    /// <summary>
    /// One trigger rule on a single tag, with a round trip through XML in FromXml and AsXml.
    /// </summary>
    public class Condition {
        /// <summary>
        /// Data type of the values being compared. Used to check if the Tag type and
        /// the Type of this Condition match.
        /// </summary>
        public string       DataType        { get; set; }

        /// <summary>
        /// Conditional type of this Condition
        /// Whether greater than, less than, or within bounds, with hysteresis
        /// </summary>
        public TriggerCondition ConditionType   { get; set; }

        /// <summary>
        /// Globally unique identifier for this specific condition
        /// </summary>
        public int          ConditionID     { get; set; }

        /// <summary>
        /// Name of this Condition
        /// </summary>
        public string       ConditionName   { get; set; }

        /// <summary>
        /// TagID of the Tag being monitored for this Condition
        /// </summary>
        public TagId        TagID           { get; set; }

        /// <summary>
        /// Used for a "greater than" condition or a bounds condition
        /// The value that triggers this condition. If the Tag value is above this,
        /// and the condition is Greater Than, this condition will be triggered. If 
        /// the condition is an InsideBounds condition, once the Tag value moves 
        /// beyond this threshold, the condition will be triggered.
        /// </summary>
        public double       HighThreshold   { get; set; }

        /// <summary>
        /// Used for a "less than" condition or a bounds condition
        /// The threshold that triggers this condition. If the Tag value is below 
        /// this value and the condition is Less Than, this condition will be 
        /// triggered. If the condition is an InsideBounds condition, once the Tag 
        /// value moves below this threshold, the condition will be triggered
        /// </summary>
        public double       LowThreshold    { get; set; }

        /// <summary>
        /// Mechanism to store the old value of the Tag attached to this condition,
        /// for InsideBounds conditions
        /// </summary>
        public double       OldValue        { get; set; }

        /// <summary>
        /// True if this condition is being polled. Describes if this condition 
        /// is engaged, or paused.
        /// </summary>
        public bool ConditionIsActive { get; set; }

        /// <summary>
        /// Take the Xml Representation of a Condition, and turn that in to a
        /// .Net object.
        /// </summary>
        /// <param name="xCondition">XElement representation of the Condition</param>
        /// <returns>New Condition .Net object</returns>
        public static Condition FromXml( XElement xCondition ) {
            // Missing or empty elements fall back to defaults: ID 0, thresholds 0, and type
            // GreaterThan. Name and DataType stay null. TagID, OldValue and ConditionIsActive are
            // not read from the XML.
            var condition = new Condition() {
                ConditionID     = (int?)xCondition.Element( "ConditionID" ) ?? 0,
                ConditionName   = (string)xCondition.Element( "ConditionName" ),
                ConditionType   = XmlHelpers.ParseEnumSafe<TriggerCondition>( xCondition.Element( "ConditionType" ) ) ?? TriggerCondition.GreaterThan,
                HighThreshold   = (double?)xCondition.Element( "HighThreshold" ) ?? 0,
                LowThreshold    = (double?)xCondition.Element( "LowThreshold" ) ?? 0,
                DataType        = (string)xCondition.Element( "DataType" )
            };
            return condition;
        }
        /// <summary>
        /// Take a Condition .Net object, and turn that in to an
        /// XML representation.
        /// </summary>
        /// <returns>XML representation of Condition</returns>
        public XElement AsXml() {
            // TagID, OldValue and ConditionIsActive are not written, so they are lost on a round
            // trip through FromXml.
            XElement xCondition = new XElement( "Condition",
                new XElement( "ConditionID", ConditionID ),
                new XElement( "ConditionName", ConditionName ),
                new XElement( "ConditionType", ConditionType ),
                new XElement( "HighThreshold", HighThreshold ),
                new XElement( "LowThreshold", LowThreshold ),
                new XElement( "DataType", DataType )
                );

            return xCondition;
        }
    }
}
