/*
 * Contract returning any extra LocalizedTextField entries an object needs translated.
 */
using System.Collections.Generic;
using JALNERO.Core.Data.Localization;

namespace JALNERO.Core.Data
{
    internal interface IHasLocalizationInterface
    {
        List<LocalizedTextField> getExtraTranslatableFields();
    }
}
