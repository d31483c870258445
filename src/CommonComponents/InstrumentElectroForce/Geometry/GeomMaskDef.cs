/*
 * Bit flags naming geometry fields, one bit per field, combined with bitwise OR; All sets the low
 * eight bits.
 */
using System;

namespace CalroVex.CommonComponents.InstrumentElectroForce.Geometry
{
    [Flags]
    public enum GeomMaskDef
    {
        None = 0,

        Length = 0x0001,
        Width = 0x0002,
        Thickness = 0x0004,
        Diameter = 0x0008,
        SpacerWidth = 0x0010,
        StressConst = 0x0020,
        StrainConst = 0x0040,

        All = 0x00FF
    }
}
