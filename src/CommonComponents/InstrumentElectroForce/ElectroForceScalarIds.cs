/*
 * Holds fixed GUID ids for ElectroForce scalar values as public static fields, so other code can
 * refer to them by name. Several of these GUIDs are the same values as fields in
 * ElectroForceVariableConstants, so a scalar and its matching variable share one id. The protected
 * constructor allows instances only through a derived class.
 */
using System;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    public class ElectroForceScalarIds
    {
		#region Constructor 
		protected ElectroForceScalarIds() { }
		#endregion Constructor

        public static Guid MeasuredOvenTemp = new Guid(" F0CA7F53-3408-43FB-ADB4-CE4A92DFFE37");
        public static Guid DesiredTemp = new Guid(" 77270AA1-C1B9-4B0D-A354-0775B7B7E6D1");
        public static Guid DesiredGap = new Guid(" C8449EC0-45F3-4B60-82ED-83CEA4B27EEE");
        public static Guid DisplacementTHDN = new Guid(" 4D38A616-37E2-416D-9893-DA2335516BDD");
        public static Guid LoadTHDN = new Guid(" EB6C6B93-E360-4761-A121-8E845AC469FB");
        public static Guid DwellatMean = new Guid(" 5E7AA752-9BBC-441C-AF6C-D4E79F075E82");
        public static Guid PreCycles = new Guid(" 02B5C7D2-61AA-4847-A4DB-BA18036C469B");
        public static Guid DwellatTemp = new Guid(" 07C16350-7FE4-4B9D-966C-633F4EAB9013");
        /// <summary>
        /// HoldValue and CalcType have no same-GUID entry in ElectroForceVariableConstants. That
        /// class splits hold values into separate load and displacement ids instead.
        /// </summary>
        public static Guid HoldValue = new Guid(" D5176473-442D-428B-B137-48B9517832F7");
        public static Guid HoldValueDwell = new Guid(" 80160C91-FBC2-4FF0-814C-C97CAF8161DF");
        public static Guid ShapeTypeEnum = new Guid(" 68F670F6-A416-4648-8038-DFE75A993EF9");
        public static Guid ClampEquationSet = new Guid(" B93E2C5B-E9FB-43E9-B3FB-25DE32C79DFF");
        public static Guid ProcedureGeomMaskBits = new Guid(" 54FE6A8A-FEC9-426E-BECA-45E79FF2CFD2");
        public static Guid CalcType = new Guid("{2D7051D5-73B4-4C7D-AC14-B46B3134858A}");



    }
}
