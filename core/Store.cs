using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace LarderDesk.Core
{
    /// <summary>
    /// The catalog, the shelf and the dishes, kept as three JSON files in one folder.
    /// </summary>
    public class Store
    {
        private const string IngredientsFile = "ingredients.json";
        private const string PantryFile = "pantry.json";
        private const string RecipesFile = "recipes.json";

        private readonly string _folder;
        // Ids are handed out from these counters, which are saved, so a deleted id never returns.
        private int _nextIngredientId = 1;
        private int _nextRecipeId = 1;

        public List<Ingredient> Ingredients { get; private set; } = new List<Ingredient>();
        public List<Recipe> Recipes { get; private set; } = new List<Recipe>();
        public List<int> PantryIds { get; private set; } = new List<int>();

        /// <summary>
        /// Null after a save that worked; else names the file that failed and why.
        /// </summary>
        public string LastSaveError { get; private set; }
        public bool RequiresFreshStart { get; private set; }
        public string StartupMessage { get; private set; }

        public Store() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LarderDesk")) { }

        public Store(string folder)
        {
            _folder = folder;
            Load();
        }

        public string IngredientName(int id)
        {
            Ingredient ing = FindIngredient(id);
            return ing == null ? string.Empty : ing.Name;
        }

        /// <summary>
        /// Returns the id of the ingredient of that name, case aside, adding it when the catalog
        /// lacks it; 0 for a blank name. Does not save.
        /// </summary>
        public int FindOrAddIngredient(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return 0;
            }
            name = name.Trim();
            for (int i = 0; i < Ingredients.Count; i++)
            {
                if (string.Equals(Ingredients[i].Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return Ingredients[i].Id;
                }
            }
            Ingredient ing = new Ingredient();
            ing.Id = _nextIngredientId++;
            ing.Name = name;
            Ingredients.Add(ing);
            return ing.Id;
        }

        public void AddToPantry(int id)
        {
            if (FindIngredient(id) != null && !PantryIds.Contains(id))
            {
                PantryIds.Add(id);
            }
        }

        public void RemoveFromPantry(int id)
        {
            PantryIds.Remove(id);
        }

        public void AddRecipe(string title, string notes, string ingredientList)
        {
            Recipe recipe = new Recipe();
            recipe.Id = _nextRecipeId++;
            recipe.Title = title;
            recipe.Notes = notes;
            recipe.IngredientIds = ParseIngredientList(ingredientList);
            Recipes.Add(recipe);
            Save();
        }

        public void UpdateRecipe(int id, string title, string notes, string ingredientList)
        {
            for (int i = 0; i < Recipes.Count; i++)
            {
                if (Recipes[i].Id == id)
                {
                    Recipes[i].Title = title;
                    Recipes[i].Notes = notes;
                    Recipes[i].IngredientIds = ParseIngredientList(ingredientList);
                    Save();
                    return;
                }
            }
        }

        public void DeleteRecipe(int id)
        {
            Recipes.RemoveAll(r => r.Id == id);
            Save();
        }

        /// <summary>
        /// Takes the ingredient out of the catalog, off the shelf and out of every dish.
        /// </summary>
        public void DeleteIngredient(int id)
        {
            Ingredients.RemoveAll(ing => ing.Id == id);
            PantryIds.Remove(id);
            for (int i = 0; i < Recipes.Count; i++)
            {
                Recipes[i].IngredientIds.Remove(id);
            }
            Save();
        }

        /// <summary>
        /// Dishes in stored order whose title holds the query, case aside; an empty query keeps all.
        /// </summary>
        public List<RecipeMatch> MatchRecipes(string query, bool readyOnly)
        {
            List<RecipeMatch> matches = new List<RecipeMatch>();
            for (int i = 0; i < Recipes.Count; i++)
            {
                Recipe recipe = Recipes[i];
                if (!string.IsNullOrEmpty(query) && recipe.Title.IndexOf(query, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
                int missing = 0;
                for (int j = 0; j < recipe.IngredientIds.Count; j++)
                {
                    if (!PantryIds.Contains(recipe.IngredientIds[j]))
                    {
                        missing++;
                    }
                }
                if (readyOnly && missing > 0)
                {
                    continue;
                }
                RecipeMatch match = new RecipeMatch();
                match.Recipe = recipe;
                match.CanMake = missing == 0;
                match.StatusText = missing == 0 ? "ready to cook" : "missing " + missing;
                matches.Add(match);
            }
            return matches;
        }

        /// <summary>
        /// Writes the three files; on failure sets LastSaveError instead of throwing.
        /// </summary>
        public void Save()
        {
            JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true };
            string[] names = { IngredientsFile, PantryFile, RecipesFile };
            string[] texts =
            {
                JsonSerializer.Serialize(new StoredList<Ingredient> { NextId = _nextIngredientId, Items = Ingredients }, options),
                JsonSerializer.Serialize(PantryIds, options),
                JsonSerializer.Serialize(new StoredList<Recipe> { NextId = _nextRecipeId, Items = Recipes }, options)
            };
            string current = _folder;
            try
            {
                Directory.CreateDirectory(_folder);
                for (int i = 0; i < names.Length; i++)
                {
                    current = names[i];
                    File.WriteAllText(Path.Combine(_folder, names[i]), texts[i]);
                }
                LastSaveError = null;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LastSaveError = "Could not save " + current + ": " + ex.Message;
            }
        }

        public bool CreateFreshState()
        {
            return false;
        }

        private void Load()
        {
            StoredList<Ingredient> ingredients = Read<StoredList<Ingredient>>(IngredientsFile);
            if (ingredients != null)
            {
                Ingredients = ingredients.Items;
                _nextIngredientId = ingredients.NextId;
            }
            PantryIds = Read<List<int>>(PantryFile) ?? new List<int>();
            StoredList<Recipe> recipes = Read<StoredList<Recipe>>(RecipesFile);
            if (recipes != null)
            {
                Recipes = recipes.Items;
                _nextRecipeId = recipes.NextId;
            }
        }

        private T Read<T>(string name) where T : class
        {
            string path = Path.Combine(_folder, name);
            if (!File.Exists(path))
            {
                return null;
            }
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path));
        }

        private Ingredient FindIngredient(int id)
        {
            for (int i = 0; i < Ingredients.Count; i++)
            {
                if (Ingredients[i].Id == id)
                {
                    return Ingredients[i];
                }
            }
            return null;
        }

        private List<int> ParseIngredientList(string ingredientList)
        {
            List<int> ids = new List<int>();
            string[] pieces = (ingredientList ?? string.Empty).Split(',');
            for (int i = 0; i < pieces.Length; i++)
            {
                int id = FindOrAddIngredient(pieces[i]);
                if (id > 0 && !ids.Contains(id))
                {
                    ids.Add(id);
                }
            }
            return ids;
        }

        /// <summary>
        /// The shape of ingredients.json and recipes.json: the next id to hand out, then the items.
        /// </summary>
        private class StoredList<T>
        {
            public int NextId { get; set; } = 1;
            public List<T> Items { get; set; } = new List<T>();
        }
    }
}
