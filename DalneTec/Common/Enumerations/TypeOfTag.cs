/*
 * Tag value types: number, string, expression or bool.
 */
using System;

namespace DalneTec.Common.Enumerations;

public enum TypeOfTag
{
    Number,
    String,
    Expression,
    Bool
}
