/*
 * Main window that shows one of three pages, chosen by the _page string, in a single list. It
 * rebuilds that list from Store after every action. Add, Edit, Delete and double-click gather
 * input through PromptWindow, change the store, then report any LastSaveError and call Refresh.
 * The constructor must create the store, then handle its startup state, then draw the first list,
 * so that a fresh sample state is what gets shown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LarderDesk.Core;

namespace LarderDesk
{
    public partial class MainWindow : Window
    {
        private readonly Store _store;
        /// <summary>
        /// Holds "recipes", "pantry" or "ingredients". Any other value falls into the ingredients
        /// branches of Add_Click and Refresh.
        /// </summary>
        private string _page = "recipes";

        public MainWindow()
        {
            InitializeComponent();
            _store = new Store();
            HandleStartupState();
            Refresh();
        }

        /// <summary>
        /// If the box held text, clearing it raises SearchBox_TextChanged, which already refreshes
        /// with the new page. The explicit Refresh covers the case where the box was already empty.
        /// </summary>
        private void ShowRecipes_Click(object sender, RoutedEventArgs e) { _page = "recipes"; SearchBox.Text = string.Empty; Refresh(); }
        private void ShowPantry_Click(object sender, RoutedEventArgs e) { _page = "pantry"; SearchBox.Text = string.Empty; Refresh(); }
        private void ShowIngredients_Click(object sender, RoutedEventArgs e) { _page = "ingredients"; SearchBox.Text = string.Empty; Refresh(); }
        private void FilterChanged(object sender, RoutedEventArgs e) { Refresh(); }
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) { Refresh(); }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (_page == "recipes")
            {
                // The boxes map as Value1 = title, Value2 = ingredient text, Value3 = notes.
                // RequireValue1 keeps the dialog open on a blank title.
                var dlg = new PromptWindow("New dish", "Title", "Ingredients (comma-separated)", "Notes");
                dlg.Owner = this;
                dlg.RequireValue1 = true;
                if (dlg.ShowDialog() == true)
                {
                    string title = (dlg.Value1 ?? string.Empty).Trim();
                    // AddRecipe receives the notes (Value3) before the ingredient text (Value2).
                    // Only the title is trimmed here.
                    _store.AddRecipe(title, dlg.Value3, dlg.Value2);
                    ShowSaveFailureIfNeeded();
                }
            }
            else if (_page == "pantry")
            {
                // Empty labels hide boxes 2 and 3, so the dialog asks only for a name.
                var dlg = new PromptWindow("Put on the shelf", "Ingredient name", "", "");
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                {
                    int ingredientId = _store.FindOrAddIngredient(dlg.Value1);
                    // An id of 0 is treated as no usable name. Returning here skips both Save and
                    // the final Refresh.
                    if (ingredientId == 0)
                    {
                        ShowEntryRequired("Enter an ingredient name before putting it on the shelf.");
                        return;
                    }
                    _store.AddToPantry(ingredientId);
                    _store.Save();
                    ShowSaveFailureIfNeeded();
                }
            }
            else
            {
                var dlg = new PromptWindow("New ingredient", "Name (or comma list)", "", "");
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                {
                    // "salt, pepper" splits into "salt" and " pepper", and each piece goes to
                    // FindOrAddIngredient as is. If any piece yields a positive id, a single Save
                    // covers the whole list.
                    string[] names = (dlg.Value1 ?? string.Empty).Split(',');
                    bool added = false;
                    for (int i = 0; i < names.Length; i++)
                    {
                        if (_store.FindOrAddIngredient(names[i]) > 0)
                        {
                            added = true;
                        }
                    }
                    if (!added)
                    {
                        ShowEntryRequired("Enter at least one ingredient name.");
                        return;
                    }
                    _store.Save();
                    ShowSaveFailureIfNeeded();
                }
            }
            // Runs whether the dialog was accepted or cancelled.
            Refresh();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            RowItem item = MainList.SelectedItem as RowItem;
            // Editing applies only to dishes. A double-click on the recipes page also lands here.
            if (item == null || _page != "recipes")
            {
                return;
            }
            // Rows carry only display text, so the full Recipe is looked up by Id. A null result
            // means no recipe with that Id is in the store.
            Recipe recipe = FindRecipe(item.Id);
            if (recipe == null)
            {
                return;
            }
            // Turns the id list back into comma-separated names, the same format the Add dialog
            // accepts, to prefill the Ingredients box.
            string ingredientList = JoinNames(recipe.IngredientIds);
            var dlg = new PromptWindow("Edit dish", "Title", "Ingredients (comma-separated)", "Notes", recipe.Title, ingredientList, recipe.Notes);
            dlg.Owner = this;
            dlg.RequireValue1 = true;
            if (dlg.ShowDialog() == true)
            {
                string title = (dlg.Value1 ?? string.Empty).Trim();
                _store.UpdateRecipe(recipe.Id, title, dlg.Value3, dlg.Value2);
                ShowSaveFailureIfNeeded();
                Refresh();
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            RowItem item = MainList.SelectedItem as RowItem;
            // The pantry page has no delete; items leave the shelf by double-click instead.
            if (item == null || (_page != "recipes" && _page != "ingredients"))
            {
                return;
            }
            string msg = _page == "ingredients" ? "Delete \"" + item.Title + "\"? It will also be removed from the shelf and any dishes that use it." : "Delete \"" + item.Title + "\"?";
            if (MessageBox.Show(this, msg, "Larder Desk", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }
            if (_page == "recipes")
            {
                _store.DeleteRecipe(item.Id);
            }
            else
            {
                _store.DeleteIngredient(item.Id);
            }
            ShowSaveFailureIfNeeded();
            Refresh();
        }

        private void MainList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RowItem item = MainList.SelectedItem as RowItem;
            if (item == null)
            {
                return;
            }
            // Double-click does a different job on each page: on pantry it removes the item from
            // the shelf, on ingredients it stocks the item, and on recipes it opens the edit
            // dialog.
            if (_page == "pantry")
            {
                _store.RemoveFromPantry(item.Id);
                _store.Save();
                ShowSaveFailureIfNeeded();
                Refresh();
            }
            else if (_page == "ingredients")
            {
                _store.AddToPantry(item.Id);
                _store.Save();
                ShowSaveFailureIfNeeded();
                Refresh();
            }
            else
            {
                Edit_Click(sender, e);
            }
        }

        /// <summary>
        /// Builds a new RowItem list each time and replaces ItemsSource, because rows have no
        /// change notifications. Button visibility also follows the page: recipes shows the
        /// checkbox, Edit and Delete; pantry shows none of them; ingredients shows only Delete.
        /// </summary>
        private void Refresh()
        {
            string q = SearchBox.Text ?? string.Empty;
            List<RowItem> rows = new List<RowItem>();

            if (_page == "recipes")
            {
                ReadyOnlyBox.Visibility = Visibility.Visible;
                EditButton.Visibility = Visibility.Visible;
                DeleteButton.Visibility = Visibility.Visible;
                // IsChecked is nullable; a null state counts as unchecked.
                bool readyOnly = ReadyOnlyBox.IsChecked ?? false;
                // Recipe filtering is left to MatchRecipes. The other two pages filter here
                // instead.
                List<RecipeMatch> matches = _store.MatchRecipes(q, readyOnly);
                for (int i = 0; i < matches.Count; i++)
                {
                    RecipeMatch m = matches[i];
                    RowItem row = new RowItem();
                    row.Id = m.Recipe.Id;
                    row.Title = m.Recipe.Title;
                    // For ids naming "Flour" and "Eggs" with notes "Sift", Detail becomes "Flour,
                    // Eggs — Sift". With no notes it is just "Flour, Eggs".
                    row.Detail = JoinNames(m.Recipe.IngredientIds) + (string.IsNullOrEmpty(m.Recipe.Notes) ? string.Empty : " — " + m.Recipe.Notes);
                    row.Status = m.StatusText;
                    // FindResource throws if the key is missing from the resource lookup.
                    row.StatusBrush = m.CanMake ? (Brush)FindResource("ReadyBrush") : (Brush)FindResource("MissingBrush");
                    rows.Add(row);
                }
            }
            else if (_page == "pantry")
            {
                ReadyOnlyBox.Visibility = Visibility.Collapsed;
                EditButton.Visibility = Visibility.Collapsed;
                DeleteButton.Visibility = Visibility.Collapsed;
                for (int i = 0; i < _store.PantryIds.Count; i++)
                {
                    int ingId = _store.PantryIds[i];
                    string name = _store.IngredientName(ingId);
                    // This is a case-insensitive substring match: "sal" keeps "Salt". An empty
                    // query keeps every row.
                    if (q.Length > 0 && name.IndexOf(q, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }
                    RowItem row = new RowItem();
                    row.Id = ingId;
                    row.Title = name;
                    row.Detail = "On the shelf — double-click to remove";
                    row.Status = "stocked";
                    row.StatusBrush = (Brush)FindResource("ReadyBrush");
                    rows.Add(row);
                }
            }
            else
            {
                ReadyOnlyBox.Visibility = Visibility.Collapsed;
                EditButton.Visibility = Visibility.Collapsed;
                DeleteButton.Visibility = Visibility.Visible;
                for (int i = 0; i < _store.Ingredients.Count; i++)
                {
                    Ingredient ing = _store.Ingredients[i];
                    if (q.Length > 0 && ing.Name.IndexOf(q, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }
                    // Whether the item is stocked sets the detail text, the status text and the
                    // colour together.
                    bool stocked = _store.PantryIds.Contains(ing.Id);
                    RowItem row = new RowItem();
                    row.Id = ing.Id;
                    row.Title = ing.Name;
                    row.Detail = stocked ? "Already on the shelf" : "Double-click to stock";
                    row.Status = stocked ? "in stock" : "catalog";
                    row.StatusBrush = stocked ? (Brush)FindResource("ReadyBrush") : (Brush)FindResource("TextSecondaryBrush");
                    rows.Add(row);
                }
            }

            MainList.ItemsSource = rows;
        }

        /// <summary>
        /// Names are joined with ", " in id order. An empty list gives an empty string.
        /// </summary>
        private string JoinNames(List<int> ids)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < ids.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(_store.IngredientName(ids[i]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Linear scan over Recipes; returns null when no recipe has the id.
        /// </summary>
        private Recipe FindRecipe(int id)
        {
            for (int i = 0; i < _store.Recipes.Count; i++)
            {
                if (_store.Recipes[i].Id == id)
                {
                    return _store.Recipes[i];
                }
            }
            return null;
        }

        private void ShowEntryRequired(string message)
        {
            MessageBox.Show(this, message, "Larder Desk", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Has two cases. If the store needs a fresh start, the user is asked whether to rebuild;
        /// declining does nothing further. Otherwise any non-empty StartupMessage is shown as a
        /// plain warning.
        /// </summary>
        private void HandleStartupState()
        {
            if (_store.RequiresFreshStart)
            {
                string message = _store.StartupMessage + "\r\n\r\nStart with fresh sample data? The unreadable files will be renamed with a .corrupt suffix.";
                MessageBoxResult result = MessageBox.Show(this, message, "Larder Desk", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                // A false result from CreateFreshState is reported through LastSaveError.
                if (result == MessageBoxResult.Yes && !_store.CreateFreshState())
                {
                    ShowSaveFailureIfNeeded();
                }
            }
            else if (!string.IsNullOrEmpty(_store.StartupMessage))
            {
                MessageBox.Show(this, _store.StartupMessage, "Larder Desk", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// A null or empty LastSaveError shows nothing, so every mutation path can call this
        /// without checking first.
        /// </summary>
        private void ShowSaveFailureIfNeeded()
        {
            if (!string.IsNullOrEmpty(_store.LastSaveError))
            {
                MessageBox.Show(this, _store.LastSaveError, "Larder Desk", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }

    /// <summary>
    /// Plain data row for the list. No change notifications; Refresh builds new rows rather than
    /// editing these in place.
    /// </summary>
    public class RowItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public string Status { get; set; }
        public Brush StatusBrush { get; set; }
    }
}
