namespace QuaveVan.Common
{
    public static class Enums
    {
        /// <summary>Pre/post question types beside the plain ones (1 text, 6-8 photo, 9 name/role).</summary>
        public enum PrePostType { MultyTabs = 5 }

        /// <summary>ELNEBEXAuditLocation.Type.</summary>
        public enum UserLocationType { Location = 1, Region = 2, Role = 3 }
    }
}
