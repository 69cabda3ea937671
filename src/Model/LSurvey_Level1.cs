/*
 * Holds one level-one survey item as a sqlite-net row. It carries a caller-supplied key, link,
 * text and guidance, section and sequencing values, a version and timestamps. It also has ten
 * parallel answer-option groups and fields for display flags, answer, note and color. No methods
 * are defined, so the rules tying these fields together live in the code that fills them.
 */
using System;
using SQLite;

namespace QuaveVan.Model
{
    public class LSurvey_Level1
    {
        /// <summary>
        /// Without AutoIncrement the database does not assign this key, so callers must set NPK.
        /// Inserting a second row with the same NPK fails on the primary key constraint.
        /// </summary>
        [PrimaryKey]
        public int NPK { get; set; }

        public int NLINK { get; set; }
        public string CDESC { get; set; }
        public string mdesc_long { get; set; }
        public int NMAND { get; set; }
        public bool LBARCODE { get; set; }
        public bool LPROMPT { get; set; }
        public int NAUTOSAVE { get; set; }
        public int nSectionOn { get; set; }
        public int nKPI_percent { get; set; }
        public bool lSaveSection { get; set; }
        public string cSection_group { get; set; }
        public int nResponsibility { get; set; }
        public bool lon { get; set; }
        public int nSequence_id { get; set; }
        public int nversion_id { get; set; }
        /// <summary>
        /// Both timestamps are non-nullable DateTime values and default to DateTime.MinValue when a
        /// row carries none.
        /// </summary>
        public DateTime TCREATION_DTIME { get; set; }
        public DateTime TUPDATE_DTIME { get; set; }
        public string CUPDATE_USER { get; set; }
        public string cDoAnswer { get; set; }
        public string cDontDoAnswer { get; set; }

        public string cAuditcontrol { get; set; }
        public string cAuditCategories { get; set; }

        /// <summary>
        /// Index, the FlagFor flags, SurveyLevel, CAnswer, CNote and CColor carry no Ignore
        /// attribute, so sqlite-net stores them as columns like the rest.
        /// </summary>
        public int Index { get; set; }
        public bool FlagForIndent1 { get; set; }
        public bool FlagForIndent2 { get; set; }
        public bool FlagForGuidance { get; set; }
        public bool FlagForBlack { get; set; }
        public bool FlagForGreen { get; set; }
        public bool FlagForRed { get; set; }

        public int SurveyLevel { get; set; }
        /// <summary>
        /// NTYPE is a decimal, the same type as the NTYPE fields of LSaved_Result and
        /// LSurvey_Level2.
        /// </summary>
        public decimal NTYPE { get; set; }
        public string CAnswer { get; set; }
        public bool CAnsverShowHide { get; set; }
        public string CNote { get; set; }
        public bool CNoteShowHide { get; set; }
        public string CColor { get; set; }
        /// <summary>
        /// The CMULTI, LMULTI_ON, NMULTI, lmulti_anson and LMULTI_ACT groups run in parallel from 1
        /// to 10. For example, option 3 spans CMULTI3, LMULTI3_ON, NMULTI3, lmulti3_anson and
        /// LMULTI3_ACT, so adding an eleventh option means adding a field to each group.
        /// </summary>
        public string CMULTI1 { get; set; }
        public string CMULTI2 { get; set; }
        public string CMULTI3 { get; set; }
        public string CMULTI4 { get; set; }
        public string CMULTI5 { get; set; }
        public string CMULTI6 { get; set; }
        public string CMULTI7 { get; set; }
        public string CMULTI8 { get; set; }
        public string CMULTI9 { get; set; }
        public string CMULTI10 { get; set; }
        public bool LMULTI1_ON { get; set; }
        public bool LMULTI2_ON { get; set; }
        public bool LMULTI3_ON { get; set; }
        public bool LMULTI4_ON { get; set; }
        public bool LMULTI5_ON { get; set; }
        public bool LMULTI6_ON { get; set; }
        public bool LMULTI7_ON { get; set; }
        public bool LMULTI8_ON { get; set; }
        public bool LMULTI9_ON { get; set; }
        public bool LMULTI10_ON { get; set; }

        /// <summary>
        /// Decimal rather than integer, so a fractional value such as 0.5 for an option is kept
        /// exactly.
        /// </summary>
        public decimal NMULTI1 { get; set; }
        public decimal NMULTI2 { get; set; }
        public decimal NMULTI3 { get; set; }
        public decimal NMULTI4 { get; set; }
        public decimal NMULTI5 { get; set; }
        public decimal NMULTI6 { get; set; }
        public decimal NMULTI7 { get; set; }
        public decimal NMULTI8 { get; set; }
        public decimal NMULTI9 { get; set; }
        public decimal NMULTI10 { get; set; }

        public string MGUIDANCE { get; set; }

        /// <summary>
        /// Nullable, so each lmulti_anson flag can be null, true or false, unlike the plain bool
        /// LMULTI_ON and LMULTI_ACT flags beside it.
        /// </summary>
        public bool? lmulti1_anson { get; set; }
        public bool? lmulti2_anson { get; set; }
        public bool? lmulti3_anson { get; set; }
        public bool? lmulti4_anson { get; set; }
        public bool? lmulti5_anson { get; set; }
        public bool? lmulti6_anson { get; set; }
        public bool? lmulti7_anson { get; set; }
        public bool? lmulti8_anson { get; set; }
        public bool? lmulti9_anson { get; set; }
        public bool? lmulti10_anson { get; set; }

        /// <summary>
        /// These ten flags are plain bools, so a row that never set one reads it as false.
        /// </summary>
        public bool LMULTI1_ACT { get; set; }
        public bool LMULTI2_ACT { get; set; }
        public bool LMULTI3_ACT { get; set; }
        public bool LMULTI4_ACT { get; set; }
        public bool LMULTI5_ACT { get; set; }
        public bool LMULTI6_ACT { get; set; }
        public bool LMULTI7_ACT { get; set; }
        public bool LMULTI8_ACT { get; set; }
        public bool LMULTI9_ACT { get; set; }
        public bool LMULTI10_ACT { get; set; }
    }
}
