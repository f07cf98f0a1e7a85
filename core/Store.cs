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
        // Files that were there but did not read; CreateFreshState renames them.
        private readonly List<string> _unreadable = new List<string>();

        public List<Ingredient> Ingredients { get; private set; } = new List<Ingredient>();
        public List<Recipe> Recipes { get; private set; } = new List<Recipe>();
        public List<int> PantryIds { get; private set; } = new List<int>();

        /// <summary>
        /// Null after a save that worked; else names the file that failed and why.
        /// </summary>
        public string LastSaveError { get; private set; }
        /// <summary>
        /// True when a data file could not be read; StartupMessage then names each such file.
        /// </summary>
        public bool RequiresFreshStart { get; private set; }
        /// <summary>
        /// Null when loading went well; else what went wrong, for the window to show.
        /// </summary>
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
            AddRecipeUnsaved(title, notes, ingredientList);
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

        /// <summary>
        /// Renames each unreadable file with a .corrupt suffix, then starts over from the sample
        /// data and saves it. False, with LastSaveError set, when any of that fails.
        /// </summary>
        public bool CreateFreshState()
        {
            while (_unreadable.Count > 0)
            {
                string path = Path.Combine(_folder, _unreadable[0]);
                try
                {
                    File.Move(path, path + ".corrupt", true);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    LastSaveError = "Could not rename " + _unreadable[0] + ": " + ex.Message;
                    return false;
                }
                _unreadable.RemoveAt(0);
            }
            LoadSample();
            Save();
            if (LastSaveError != null)
            {
                return false;
            }
            RequiresFreshStart = false;
            return true;
        }

        private void Load()
        {
            if (!File.Exists(Path.Combine(_folder, IngredientsFile)) && !File.Exists(Path.Combine(_folder, PantryFile)) && !File.Exists(Path.Combine(_folder, RecipesFile)))
            {
                // First start: the sample data, saved, so the first window is not empty.
                LoadSample();
                Save();
                StartupMessage = LastSaveError;
                return;
            }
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
            // Where the catalog did not read, the shelf and the dishes still hold its ids: new
            // ingredients take ids above them.
            for (int i = 0; i < PantryIds.Count; i++)
            {
                _nextIngredientId = Math.Max(_nextIngredientId, PantryIds[i] + 1);
            }
            for (int i = 0; i < Recipes.Count; i++)
            {
                for (int j = 0; j < Recipes[i].IngredientIds.Count; j++)
                {
                    _nextIngredientId = Math.Max(_nextIngredientId, Recipes[i].IngredientIds[j] + 1);
                }
            }
            RequiresFreshStart = _unreadable.Count > 0;
        }

        private void LoadSample()
        {
            Ingredients = new List<Ingredient>();
            PantryIds = new List<int>();
            Recipes = new List<Recipe>();
            _nextIngredientId = 1;
            _nextRecipeId = 1;
            string[] stocked = { "Flour", "Eggs", "Milk", "Butter" };
            for (int i = 0; i < stocked.Length; i++)
            {
                AddToPantry(FindOrAddIngredient(stocked[i]));
            }
            AddRecipeUnsaved("Pancakes", "Rest the batter for half an hour.", "Flour, Eggs, Milk, Butter");
            AddRecipeUnsaved("Tomato omelette", string.Empty, "Eggs, Tomatoes, Butter");
            AddRecipeUnsaved("Shortbread", "Chill before baking.", "Flour, Butter, Sugar");
        }

        /// <summary>
        /// Null for a missing file, and for one that does not read, which is then noted as
        /// unreadable with the reason in StartupMessage.
        /// </summary>
        private T Read<T>(string name) where T : class
        {
            string path = Path.Combine(_folder, name);
            if (!File.Exists(path))
            {
                return null;
            }
            T value = null;
            string reason = "it holds no data.";
            try
            {
                value = JsonSerializer.Deserialize<T>(File.ReadAllText(path));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
            {
                reason = ex.Message;
            }
            if (value == null)
            {
                _unreadable.Add(name);
                StartupMessage = (StartupMessage == null ? string.Empty : StartupMessage + Environment.NewLine) + "Could not read " + name + ": " + reason;
            }
            return value;
        }

        private void AddRecipeUnsaved(string title, string notes, string ingredientList)
        {
            Recipe recipe = new Recipe();
            recipe.Id = _nextRecipeId++;
            recipe.Title = title;
            recipe.Notes = notes;
            recipe.IngredientIds = ParseIngredientList(ingredientList);
            Recipes.Add(recipe);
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
