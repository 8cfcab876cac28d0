/*
 * Gives a second name to an existing GBInput so the UI can look it up under that name.
 * getDisplayName returns the alias's own display name when one is set, and otherwise the target
 * input's display name.
 */
namespace JALNERO.Core.GBInput
{
    public class GBInputAlias
    {
        public GBInput aliasFor;

        public string displayName;
        public string summaryName;

        public GBInputAlias(GBInput aliasFor)
        {
            this.aliasFor = aliasFor;
        }

        public GBInputAlias setDisplayName(string newName)
        {

            this.displayName = newName;
            return this;
        }
        public string getDisplayName()
        {
            if (!string.IsNullOrEmpty(this.displayName))
            {

                return this.displayName;
            }
            else
            {

                return aliasFor.getDisplayName();
            }
        }
    }
}
