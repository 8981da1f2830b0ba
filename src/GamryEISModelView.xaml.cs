/*
 * Builds an editor for an EIS model at run time. It shows a heading from the description of the
 * model's EIS type, then one grid row for each public, writable instance property found by
 * reflection, with the property name as the label and, beside it, a ComboBox of the enum's values
 * or a TextBox. Each editor is bound two-way directly to the model, so the model changes as the
 * user types.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BrinoRix.Model.EISModels;

namespace BrinoRix
{
    /// <summary>
    /// Interaction logic for GamryEISModelView.xaml: edits the settings of the given EIS model in
    /// place, one row a setting: a box for numbers and text, a list for choices.
    /// </summary>
    public partial class GamryEISModelView : UserControl
    {
        public GamryEISModelView(IGamryEISModel model)
        {
            InitializeComponent();
            // A null model leaves the view empty, with no heading text and no rows.
            if (model == null)
            {
                return;
            }
            EISTypeTB.Text = HelperMethods.GetDescription(model.EISType) + " EIS";

            // Inherited settings are included, and get-only properties such as EISType are left
            // out by the CanWrite test.
            foreach (PropertyInfo property in model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
            {
                // The row index is read before the row is added, so new rows continue after any
                // rows the grid already has.
                int row = PropertiesGrid.RowDefinitions.Count;
                PropertiesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                TextBlock label = new TextBlock { Text = property.Name, Margin = new Thickness(0, 2, 10, 2), VerticalAlignment = VerticalAlignment.Center };
                // PropertyChanged pushes each keystroke to the model; text that cannot convert to
                // a numeric property's type fails the binding conversion and leaves the model's
                // value unchanged.
                Binding binding = new Binding(property.Name) { Source = model, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                FrameworkElement editor;
                if (property.PropertyType.IsEnum)
                {
                    ComboBox comboBox = new ComboBox { ItemsSource = Enum.GetValues(property.PropertyType) };
                    comboBox.SetBinding(ComboBox.SelectedItemProperty, binding);
                    editor = comboBox;
                }
                else
                {
                    TextBox textBox = new TextBox();
                    textBox.SetBinding(TextBox.TextProperty, binding);
                    editor = textBox;
                }
                editor.Margin = new Thickness(0, 2, 0, 2);

                Grid.SetRow(label, row);
                Grid.SetRow(editor, row);
                Grid.SetColumn(editor, 1);
                PropertiesGrid.Children.Add(label);
                PropertiesGrid.Children.Add(editor);
            }
        }
    }
}
