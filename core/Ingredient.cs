/*
 * One catalog entry: the id that dishes and the shelf refer to, and its name.
 */
namespace LarderDesk.Core
{
    public class Ingredient
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
