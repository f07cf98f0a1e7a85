/*
 * A dish whose ingredients are held as catalog ids, with no repeats after parsing.
 */
using System.Collections.Generic;

namespace LarderDesk.Core
{
    public class Recipe
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Notes { get; set; }
        // In the order they were entered.
        public List<int> IngredientIds { get; set; } = new List<int>();
    }
}
