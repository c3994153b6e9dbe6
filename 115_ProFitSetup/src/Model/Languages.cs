/*
 * A plain list of Language items that adds no members.
 */
using System.Collections.Generic;
using ProFit.Framework.Components;
using ProFit.Setup.Properties;

namespace ProFit.Setup.Model
{
    class Languages : List<Language>
    {
    }
}
