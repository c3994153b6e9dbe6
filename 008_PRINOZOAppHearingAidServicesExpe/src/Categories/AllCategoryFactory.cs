/*
 * Builds the catch-all category by putting every non-null complaint value from the supplied
 * dictionary into one list, with no complaint types named.
 */
namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Categories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRINOZO.Resources;

    /// <summary>
    /// Contains logic for making a <see cref="AllCategoryFactory"/>
    /// </summary>
    public class AllCategoryFactory : IExpertAssistantCategoryFactory
    {
        public IExpertAssistantCategory CreateCategory(Dictionary<Type, IExpertAssistantComplaint> complaintDictionary)
        {
            var complaintList = new List<IExpertAssistantComplaint>();

            // Null values are skipped, and an empty dictionary still yields a category with no
            // complaints. The order follows the dictionary's enumeration, which Dictionary does
            // not promise.
            foreach (IExpertAssistantComplaint complaint in complaintDictionary.Values.Where((f) => f != null))
            {
                complaintList.Add(complaint);
            }

            return new ExpertAssistantCategory(DORMEREX2StringKeys.All.ToString(), 
                complaintList);
        }
    }
}
