/*
 * Chooses between two project modes; FCA is 0, the default.
 */
using Newtonsoft.Json.Linq;

namespace Integration
{
    public enum ProjectMode
    {
        FCA,
        Calveria
    };
}
