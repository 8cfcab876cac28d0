/*
 * Two kinds of tutorial element a campaign condition can refer to: a tag or a hub.
 */
namespace JALNERO.Core.DFScript.Campaigns.Conditions
{
    public enum TutorialElementType
    {
        TutorialElementTag,
        Hub
    }
}
