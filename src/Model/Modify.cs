namespace QuaveVan.Model
{
    /// <summary>
    /// The question an audit goes back to from the summary to change an answer.
    /// </summary>
    public class Modify
    {
        public int Audit_Npk { get; set; }
        public int AppTier001_Npk { get; set; }
        public int AppTier002_Npk { get; set; }
        public int AppTier003_Npk { get; set; }
        public int nToken { get; set; }
        public int SurveyLevel { get; set; }
        public int SLevel_Id { get; set; }
        public int SLevel1_Npk { get; set; }
        public int SLevel2_Npk { get; set; }
        public int SLevel3_Npk { get; set; }
        public int SLA2_Npk { get; set; }
        public int SLA3_Npk { get; set; }
    }
}
