/*
 * Defines the alarm states as a protobuf enum, and each OriginalName attribute keeps that member's
 * schema spelling for reflection and JSON.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace DalneTec.Communication.Grpc {

  #region Enums
  public enum AlarmStatus {
    /// <summary>
    /// Zero is the protobuf default, so a status left unset reads as Normal.
    /// </summary>
    [pbr::OriginalName("normal")] Normal = 0,
    /// <summary>
    /// These numbers are wire values and do not rank severity.
    /// </summary>
    [pbr::OriginalName("highAlarm")] HighAlarm = 1,
    [pbr::OriginalName("highWarning")] HighWarning = 2,
    [pbr::OriginalName("lowWarning")] LowWarning = 3,
    [pbr::OriginalName("lowAlarm")] LowAlarm = 4,
  }

  #endregion

}

#endregion Designer generated code
