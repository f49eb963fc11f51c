/*
 * Reads the enabled language branches from the CMS repository and maps each one to a plain model
 * holding only its ID and name. The mapped list is wrapped in an AvailableLanguages container for
 * the API response.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using LandaVel.Models;

namespace LandaVel.Classes
{
    public class LanguageApiItem
    {
        private readonly ILanguageBranchRepository _languageBranchRepository;

        public LanguageApiItem(ILanguageBranchRepository languageBranchRepository)
        {
            _languageBranchRepository = languageBranchRepository;
        }

        /// <summary>
        /// The parameterless constructor resolves the repository from the service locator, so
        /// callers that cannot inject one still get the registered instance.
        /// </summary>
        public LanguageApiItem() : this(ServiceLocator.Current.GetInstance<ILanguageBranchRepository>()) { }

        public IList<LanguageBranch> GetLanguages()
        {
            return _languageBranchRepository.ListEnabled();
        }

        public AvailableLanguages ConvertToSimpleLanguageModel(IList<LanguageBranch> languages)
        {
            var languagesList = languages.Select(language => new AvailableLanguageModel
            {
                LanguageId = language.LanguageID, Name = language.Name
            }).ToList();

            return new AvailableLanguages {Languages = languagesList};
        }
    }
}
