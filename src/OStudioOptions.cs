/*
 * Empty abstract base for option components, marked visible to the Concept model.
 */
using Concept.Model;

namespace OStudioFramework
{
    [ConceptVisible(true)]
    public abstract class OStudioOptions : ConceptComponent
    {
    }
}
