/*
 * Registers a CMS dashboard gadget. The base constructor names its client module path, and the
 * title, category and description set how the gadget appears in the gadget list.
 */
using EPiServer.Shell.ViewComposition;

namespace LandaVel.Business.Components
{
    [Component]
    public class AlloyComponent : ComponentDefinitionBase
    {
        public AlloyComponent()
            : base("alloy/AlloyComponent")
        {
            Title = "Gardatix Voice and Chat Integration - API Key Generator";
            Categories = new[] { "dashboard" };
            Description = "Regenerate the API key for use with the Gardatix Voice and Chat Integration API.";
        }
    }
}
