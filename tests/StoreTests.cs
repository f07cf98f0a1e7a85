/*
 * These xUnit tests run a Store against a throwaway folder on disk. Each test gets a new class
 * instance and so a new empty folder, which Dispose removes. The first store built over that
 * folder finds no files, so it seeds the sample data and saves it. Reopen then builds a second
 * store over the same folder, so assertions made on it check what was written to disk. The tests
 * cover catalog and shelf edits, dish matching, deletes, failed saves and unreadable files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LarderDesk.Core;
using Xunit;

namespace LarderDesk.Tests
{
    public class StoreTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests from sharing files, even when they run in parallel.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "larderdesk-tests", Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The folder exists only once a store has saved into it or a test has made it.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>
        /// A new store loads from disk, so anything the first store did not save is absent here.
        /// </summary>
        private Store Reopen()
        {
            return new Store(_folder);
        }

        /// <summary>
        /// An empty query with readyOnly false considers every dish; List.Find gives null when no
        /// title matches exactly.
        /// </summary>
        private static RecipeMatch MatchOf(Store store, string title)
        {
            return store.MatchRecipes(string.Empty, false).Find(m => m.Recipe.Title == title);
        }

        [Fact]
        public void CatalogAddsACommaListSkippingBlanksAndRepeats()
        {
            Store store = Reopen();
            // The sample data already fills the catalog, so counts are checked as growth from
            // here.
            int before = store.Ingredients.Count;
            List<int> ids = new List<int>();
            // As the catalog's Add does: every comma piece on its own, then one save.
            foreach (string piece in "Saffron, ,Basil, saffron ".Split(','))
            {
                ids.Add(store.FindOrAddIngredient(piece));
            }
            store.Save();

            // The pieces are "Saffron", " ", "Basil" and " saffron ". The blank gives 0, and the
            // last one is trimmed and matched without regard to case, so only two entries are
            // added.
            Assert.Equal(0, ids[1]);
            Assert.Equal(ids[0], ids[3]);
            Store reloaded = Reopen();
            Assert.Equal(before + 2, reloaded.Ingredients.Count);
            // The stored name keeps the first spelling, not the later " saffron ".
            Assert.Equal("Saffron", reloaded.IngredientName(ids[0]));
            Assert.Equal("Basil", reloaded.IngredientName(ids[2]));
        }

        [Fact]
        public void ShelfTakesANewNameAndGivesItBack()
        {
            Store store = Reopen();
            int id = store.FindOrAddIngredient("Saffron");
            store.AddToPantry(id);
            store.Save();
            Assert.Contains(id, Reopen().PantryIds);
            Assert.Equal("Saffron", Reopen().IngredientName(id));

            // The removal acts on the first store's list, and the save makes it visible to a
            // reload.
            store.RemoveFromPantry(id);
            store.Save();
            Assert.DoesNotContain(id, Reopen().PantryIds);
        }

        [Fact]
        public void BlankNamesAndUnknownOrRepeatedIdsChangeNothing()
        {
            Store store = Reopen();
            int catalog = store.Ingredients.Count;
            int shelf = store.PantryIds.Count;

            // Null and whitespace both return 0 without adding to the catalog.
            Assert.Equal(0, store.FindOrAddIngredient(null));
            Assert.Equal(0, store.FindOrAddIngredient("   "));
            // 9999 is far above the ids the sample data hands out, so the name is empty and
            // AddToPantry ignores it.
            Assert.Equal(string.Empty, store.IngredientName(9999));
            store.AddToPantry(9999);
            int id = store.FindOrAddIngredient("Saffron");
            store.AddToPantry(id);
            // The second add is a no-op because the id is already on the shelf.
            store.AddToPantry(id);

            Assert.Equal(catalog + 1, store.Ingredients.Count);
            Assert.Equal(shelf + 1, store.PantryIds.Count);
        }

        [Fact]
        public void DishBecomesReadyWhenItsLastIngredientIsStocked()
        {
            Store store = Reopen();
            // AddRecipe saves at once, and adds Rice and Parmesan to the catalog because neither
            // is there yet.
            store.AddRecipe("Risotto", "stir often", "Rice, Parmesan");
            // AddToPantry does not save, so the explicit Save is needed before reopening.
            store.AddToPantry(store.FindOrAddIngredient("Rice"));
            store.Save();
            RecipeMatch match = MatchOf(Reopen(), "Risotto");
            Assert.False(match.CanMake);
            Assert.Equal("missing 1", match.StatusText);
            Assert.Equal("stir often", match.Recipe.Notes);

            // "parmesan" finds the existing id whatever its case. This stocks the last missing
            // ingredient: missing goes from 1 to 0.
            store.AddToPantry(store.FindOrAddIngredient("parmesan"));
            store.Save();
            match = MatchOf(Reopen(), "Risotto");
            Assert.True(match.CanMake);
            Assert.Equal("ready to cook", match.StatusText);
        }

        [Fact]
        public void ReadyOnlyFilterAndTitleSearch()
        {
            Store store = Reopen();
            store.AddRecipe("Basil pesto", string.Empty, "Basil");
            // An empty list splits to one blank piece, which is dropped, so the dish needs nothing
            // and counts as ready.
            store.AddRecipe("Plain toast", string.Empty, string.Empty);

            // Single holds only because no sample title contains "pesto".
            List<RecipeMatch> found = store.MatchRecipes("PESTO", false);
            Assert.Single(found);
            Assert.Equal("Basil pesto", found[0].Recipe.Title);
            List<RecipeMatch> ready = store.MatchRecipes(null, true);
            Assert.Contains(ready, m => m.Recipe.Title == "Plain toast");
            Assert.DoesNotContain(ready, m => m.Recipe.Title == "Basil pesto");
            // With no query and no filter, every dish comes back.
            Assert.Equal(store.Recipes.Count, store.MatchRecipes(null, false).Count);
        }

        [Fact]
        public void EditedDishComesBack()
        {
            Store store = Reopen();
            store.AddRecipe("Soup", "hot", "Leek");
            // AddRecipe appends, so the new dish is last.
            int id = store.Recipes[store.Recipes.Count - 1].Id;
            // Potato gets a new id and Leek reuses its own; the repeated "potato" is dropped,
            // leaving the order Potato, Leek.
            store.UpdateRecipe(id, "Leek soup", "serve hot", "Potato, Leek, potato");

            Store reloaded = Reopen();
            Recipe recipe = MatchOf(reloaded, "Leek soup").Recipe;
            Assert.Equal(id, recipe.Id);
            Assert.Equal("serve hot", recipe.Notes);
            // On the reloaded store these names already exist, so the calls return the stored ids
            // without adding anything.
            Assert.Equal(new List<int> { reloaded.FindOrAddIngredient("Potato"), reloaded.FindOrAddIngredient("Leek") }, recipe.IngredientIds);
        }

        [Fact]
        public void DeletedDishStaysGone()
        {
            Store store = Reopen();
            store.AddRecipe("Soup", string.Empty, "Leek");
            int count = store.Recipes.Count;
            store.DeleteRecipe(store.Recipes[count - 1].Id);

            Store reloaded = Reopen();
            Assert.Equal(count - 1, reloaded.Recipes.Count);
            // No sample dish is titled "Soup", so null means the deleted dish did not come back.
            Assert.Null(MatchOf(reloaded, "Soup"));
        }

        [Fact]
        public void DeletedIngredientLeavesShelfAndDishesAndItsIdIsNotReused()
        {
            Store store = Reopen();
            store.AddRecipe("Paella", string.Empty, "Rice, Saffron");
            int rice = store.FindOrAddIngredient("Rice");
            int saffron = store.FindOrAddIngredient("Saffron");
            store.AddToPantry(saffron);
            // This removes Saffron from the catalog, the shelf and Paella, then saves.
            store.DeleteIngredient(saffron);

            Store reloaded = Reopen();
            Assert.Equal(string.Empty, reloaded.IngredientName(saffron));
            Assert.DoesNotContain(saffron, reloaded.PantryIds);
            Assert.Equal(new List<int> { rice }, MatchOf(reloaded, "Paella").Recipe.IngredientIds);
            // The saved counter is already past Saffron's old id, so adding the name again gets a
            // higher one.
            Assert.True(reloaded.FindOrAddIngredient("Saffron") > saffron);
        }

        [Fact]
        public void FailedSaveSetsLastSaveErrorAndASaveThatWorksClearsIt()
        {
            // A directory at this path makes writing recipes.json fail, after the two files before
            // it are written.
            string blocked = Path.Combine(_folder, "recipes.json");
            Directory.CreateDirectory(blocked);
            Store store = Reopen();
            store.AddRecipe("Toast", string.Empty, "Bread");
            Assert.Contains("recipes.json", store.LastSaveError);

            // Once the directory is gone, a full save works and resets the error to null.
            Directory.Delete(blocked);
            store.Save();
            Assert.Null(store.LastSaveError);
        }

        [Fact]
        public void FirstStartSavesSampleDishesThatReloadWithoutMessage()
        {
            Store first = Reopen();
            Assert.True(string.IsNullOrEmpty(first.StartupMessage));
            // Pancakes has every ingredient stocked; the omelette lacks Tomatoes.
            Assert.Contains(first.MatchRecipes(null, false), m => m.CanMake);
            Assert.Contains(first.MatchRecipes(null, false), m => !m.CanMake);

            Store reloaded = Reopen();
            Assert.False(reloaded.RequiresFreshStart);
            Assert.True(string.IsNullOrEmpty(reloaded.StartupMessage));
            Assert.Equal(first.Recipes.Count, reloaded.Recipes.Count);
            Assert.Equal(first.PantryIds, reloaded.PantryIds);
        }

        [Fact]
        public void UnreadableRecipesAskForAFreshStartThatSetsThemAside()
        {
            Reopen();
            string recipes = Path.Combine(_folder, "recipes.json");
            // Bad JSON makes Read note recipes.json as unreadable, while the other two files still
            // load.
            File.WriteAllText(recipes, "not json {");
            // An existing .corrupt file checks that the rename overwrites it.
            File.WriteAllText(recipes + ".corrupt", "older");

            Store store = Reopen();
            Assert.True(store.RequiresFreshStart);
            Assert.Contains("recipes.json", store.StartupMessage);
            Assert.NotEmpty(store.Ingredients);
            Assert.Empty(store.Recipes);

            Assert.True(store.CreateFreshState());
            Assert.False(store.RequiresFreshStart);
            // The older .corrupt content was replaced by the unreadable text.
            Assert.Equal("not json {", File.ReadAllText(recipes + ".corrupt"));
            Store reloaded = Reopen();
            Assert.False(reloaded.RequiresFreshStart);
            Assert.True(string.IsNullOrEmpty(reloaded.StartupMessage));
            Assert.NotEmpty(reloaded.Recipes);
        }

        [Fact]
        public void NewIngredientsSkipIdsThatDishesHoldWhenTheCatalogIsUnreadable()
        {
            Reopen();
            // "null" deserializes to null without throwing, so the file counts as unreadable with
            // the reason "it holds no data."
            File.WriteAllText(Path.Combine(_folder, "ingredients.json"), "null");

            Store store = Reopen();
            Assert.True(store.RequiresFreshStart);
            Assert.Contains("ingredients.json", store.StartupMessage);
            // The catalog is empty and its counter restarted, but Load raised the counter past
            // every id held by the shelf and the dishes.
            int id = store.FindOrAddIngredient("Saffron");
            Assert.DoesNotContain(id, store.PantryIds);
            Assert.DoesNotContain(store.Recipes, r => r.IngredientIds.Contains(id));
        }

        [Fact]
        public void FolderThatCannotBeMadeGivesAWarningWithoutFreshStart()
        {
            Directory.CreateDirectory(_folder);
            string blocker = Path.Combine(_folder, "blocker");
            File.WriteAllText(blocker, string.Empty);

            // The parent is a file, so the folder cannot be made and the first-start save fails
            // without throwing.
            Store store = new Store(Path.Combine(blocker, "data"));
            // No file existed to be unreadable, so the message comes from the failed save and the
            // sample data stays in memory.
            Assert.False(store.RequiresFreshStart);
            Assert.False(string.IsNullOrEmpty(store.StartupMessage));
            Assert.NotEmpty(store.Recipes);
        }
    }
}
