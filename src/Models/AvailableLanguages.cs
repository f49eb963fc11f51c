/*
 * Shapes the language list: a wrapper around entries that each hold a language id and a display
 * name.
 */
using System.Collections.Generic;

namespace LandaVel.Models
{
    public class AvailableLanguages
    {
        public List<AvailableLanguageModel> Languages { get; set; }
    }

    public class AvailableLanguageModel
    {
        public string LanguageId { get; set; }
        public string Name { get; set; }
    }
}
