/*
 * Holds GUID ids for ElectroForce variables as public static fields. The first group repeats ids
 * from ElectroForceScalarIds, so those variables and scalars share an identity. The rest belong
 * only to this class and cover measured, desired and oscillation values of strain, stress, force
 * and displacement, along with temperatures and other test quantities. The protected constructor
 * allows instances only through a derived class.
 */
using System;
using CalroVex.CommonComponents.Variables;


namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    // Constants for Variables
    public class ElectroForceVariableConstants
    {
        #region Constructor
        protected ElectroForceVariableConstants() { }
        #endregion Constructor

        /// <summary>
        /// Every GUID from here through ProcedureGeomMaskBits, except the four load and
        /// displacement gap and hold entries, also appears in ElectroForceScalarIds, so changing
        /// one side alone breaks that match.
        /// </summary>
        public static System.Guid MeasuredOvenTemp = new System.Guid(" F0CA7F53-3408-43FB-ADB4-CE4A92DFFE37");
        public static System.Guid DesiredTemp = new System.Guid(" 77270AA1-C1B9-4B0D-A354-0775B7B7E6D1");
        public static System.Guid DesiredGap = new System.Guid(" C8449EC0-45F3-4B60-82ED-83CEA4B27EEE");
        public static System.Guid DisplacementTHDN = new System.Guid(" 4D38A616-37E2-416D-9893-DA2335516BDD");
        public static System.Guid LoadTHDN = new System.Guid(" EB6C6B93-E360-4761-A121-8E845AC469FB");
        public static System.Guid DwellAtMean = new System.Guid(" 5E7AA752-9BBC-441C-AF6C-D4E79F075E82");
        public static System.Guid PreCycles = new System.Guid(" 02B5C7D2-61AA-4847-A4DB-BA18036C469B");
        public static System.Guid DwellAtTemp = new System.Guid(" 07C16350-7FE4-4B9D-966C-633F4EAB9013");
        public static System.Guid HoldValueDwell = new System.Guid(" 80160C91-FBC2-4FF0-814C-C97CAF8161DF");
        /// <summary>
        /// The load and displacement forms of gap and hold value have their own GUIDs, separate
        /// from DesiredGap and from the scalar HoldValue id.
        /// </summary>
        public static System.Guid DesiredLoadGap = new System.Guid(" 7DD1EB8C-163D-4E74-A67B-D0C2D55BB4AC");
        public static System.Guid LoadHoldValue = new System.Guid(" BAD2787E-40F4-43D9-BF31-D3CF6201D3A3");
        public static System.Guid DesiredDispGap = new System.Guid(" D72831F5-0553-445B-84B1-3D2355DEA98C");
        public static System.Guid DispHoldValue = new System.Guid(" E3F18704-E0CC-43AA-AA10-666D0242E908");
        public static System.Guid ShapeTypeEnum = new System.Guid(" 68F670F6-A416-4648-8038-DFE75A993EF9");
        public static System.Guid ClampEquationSet = new System.Guid(" B93E2C5B-E9FB-43E9-B3FB-25DE32C79DFF");
        public static System.Guid ProcedureGeomMaskBits = new System.Guid(" 54FE6A8A-FEC9-426E-BECA-45E79FF2CFD2");
        /// <summary>
        /// From here on the ids appear only in this class. Strain and stress each come in
        /// extensional and unprefixed forms, for both measured mean values and desired mean or
        /// oscillation targets.
        /// </summary>
        public static System.Guid DesiredMeanDeflection = new System.Guid("{2409D937-E3DE-43B1-A496-C6765E74F4B1}");
        public static System.Guid MeanExtensionalStrain = new System.Guid("{D54A9E26-220C-4C46-8905-027CD992685C}");
        public static System.Guid MeanStrain = new System.Guid("{037B46D6-EBE8-429F-B746-E88999DC67B0}");
        public static System.Guid DesiredMeanExtensionalStrain = new System.Guid("{A26AA47E-C216-4ADE-8662-49AC67FDB6D9}");
        public static System.Guid DesiredMeanStrain = new System.Guid("{45850939-DB50-4DDE-BB6B-67F8A25AB63A}");
        public static System.Guid DesiredOscillationExtensionalStrain = new System.Guid("{FA42692F-0548-4C00-AB0C-325F2B32FA73}");
        public static System.Guid DesiredOscillationStrain = new System.Guid("{4AF4343D-BF37-4527-87E9-81726CDA5240}");
        public static System.Guid DesiredMeanForce = new System.Guid("{8F186D40-4F47-4831-8221-3F677D4DFEA5}");
        public static System.Guid MeanForce = new System.Guid("{112A45A3-8687-4478-BF30-4CA0598A2210}");
        public static System.Guid DesiredOscillationForce = new System.Guid("{9AF2CA8A-B5E0-4C61-A727-9CFA69EF387E}");
        public static System.Guid MeanExtensionalStress = new System.Guid("{449B4D08-46B2-46BC-BC95-82D669B4EFBA}");
        public static System.Guid MeanStress = new System.Guid("{7693D448-B457-4AE6-B9CD-3C0D450AD2FF}");
        public static System.Guid DesiredMeanExtensionalStress = new System.Guid("{C6330D48-91D8-48E4-A541-4153D697FF65}");
        public static System.Guid DesiredMeanStress = new System.Guid("{D6056C9F-4256-42F7-9C3E-5FBBEC169000}");
        public static System.Guid DesiredOscillationExtensionalStress = new System.Guid("{649DA5C8-E28D-495E-98F1-44D7423F6937}");
        public static System.Guid DesiredOscillationStress = new System.Guid("{AFBC8CAC-C8B1-4F28-B9D9-75D2521FCD65}");
        /// <summary>
        /// Guid here is the same System.Guid type as the other fields, through the using System
        /// directive.
        /// </summary>
        public static Guid DispMean = new Guid("{3F2F32F9-1D1E-4CB0-831C-3A6FF2948305}");
        public static System.Guid Offset = new System.Guid("{53D815A3-642E-4694-987F-DDD473B60B9F}");
        public static System.Guid StaticDisp = new System.Guid("{EEE04E76-D872-4875-893E-5B8305F2A5EC}");
        public static System.Guid ControlTemp = new System.Guid("{35DB1320-D604-487F-9184-2BE061156017}");
        public static System.Guid AuxTemp = new System.Guid("{9f3dff3a-b115-433b-a0bf-eb4a03e85deb}");
        public static System.Guid PretensionRatio = new System.Guid("{89B491FA-E415-4951-88D4-766EB816BA6E}");
        public static System.Guid Hysteresis = new System.Guid("{3F621AD4-33F7-45A7-A418-49C1C76AE719}");
        public static System.Guid DesiredOscillationDisplacement = new System.Guid("{C67CA038-4595-462B-B555-4ABE713A86F8}");
        public static System.Guid CommandedForceTrackPct = new System.Guid("{5F5FC381-CEFB-417B-B3AE-30ADDFA23551}");
    }
}
