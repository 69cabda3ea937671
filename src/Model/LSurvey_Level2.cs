/*
 * Holds one level-two survey item for sqlite-net with the same ten-option layout as
 * LSurvey_Level1. It carries a caller-supplied key, link, text, decimal type, sequence, guidance
 * and control text, then display flags and answer, color and note fields. It lacks the level-one
 * timestamps, section settings, Index and answer show/hide flag.
 */
using SQLite;

namespace QuaveVan.Model
{
    public class LSurvey_Level2
    {
        /// <summary>
        /// Set by the caller, since there is no AutoIncrement, and a duplicate NPK is rejected on
        /// insert by the primary key constraint.
        /// </summary>
        [PrimaryKey]
        public int NPK { get; set; }

        public int NLINK { get; set; }
        public string CDESC { get; set; }
        public string mdesc_long { get; set; }
        public decimal NTYPE { get; set; }
        /// <summary>
        /// Option n spans CMULTIn, LMULTIn_ON, NMULTIn, lmultin_anson and LMULTIn_ACT, numbered 1
        /// to 10 exactly as in LSurvey_Level1, so code that handles both levels can use the same
        /// option numbering.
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
        public int nSequence_id { get; set; }
        public string MGUIDANCE { get; set; }
        public string cAuditcontrol { get; set; }

        /// <summary>
        /// These answer-on flags are nullable and can hold null as well as true or false. A loaded
        /// row that never set one reads back null, unlike the plain bool flags around them.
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

        /// <summary>
        /// These display and answer fields have no Ignore attribute, so sqlite-net stores them as
        /// columns along with the survey data.
        /// </summary>
        public bool FlagForIndent1 { get; set; }
        public bool FlagForIndent2 { get; set; }
        public bool FlagForGuidance { get; set; }
        public bool FlagForBlack { get; set; }
        public bool FlagForGreen { get; set; }
        public bool FlagForRed { get; set; }
        public int SurveyLevel { get; set; }
        public string CAnswer { get; set; }
        public string CColor { get; set; }
        public string CNote { get; set; }
        public bool CNoteShowHide { get; set; }
    }
}
