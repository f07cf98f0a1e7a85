/*
 * One search result: a dish, whether everything is stocked, and its label.
 */
namespace LarderDesk.Core
{
    public class RecipeMatch
    {
        public Recipe Recipe { get; set; }
        public bool CanMake { get; set; }
        public string StatusText { get; set; }
    }
}
