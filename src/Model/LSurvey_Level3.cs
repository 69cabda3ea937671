/*
 * Defines a row type for a local SQLite table. Each row is keyed by NPK and carries a link number,
 * description texts and a decimal type. It also has ten numbered option slots, each spread across
 * five parallel field groups, plus display flags, a level number, and answer, colour and note
 * strings.
 */
using SQLite;

namespace QuaveVan.Model
{
    public class LSurvey_Level3
    {
        /// <summary>
        /// Unlike the actions table, NPK here has no AutoIncrement, so the caller must supply the
        /// key, and inserting a second row with an existing NPK breaks the primary-key constraint.
        /// </summary>
        [PrimaryKey]
        public int NPK { get; set; }
        public int NLINK { get; set; }
        public string CDESC { get; set; }
        public string mdesc_long { get; set; }
        public decimal NTYPE { get; set; }
        /// <summary>
        /// CMULTI1 to CMULTI10 share their suffix number with LMULTIn_ON, NMULTIn, lmultin_anson
        /// and LMULTIn_ACT, so slot 3 is CMULTI3, LMULTI3_ON, NMULTI3, lmulti3_anson and
        /// LMULTI3_ACT. Adding a slot means adding one field to each of the five groups.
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
        /// These are bool? unlike the other flag groups, so each can store null as a third state
        /// besides true and false.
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
        /// None of the following fields carries Ignore, so sqlite-net stores each of them as a
        /// column like the rest.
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
