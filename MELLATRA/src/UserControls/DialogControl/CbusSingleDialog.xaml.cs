/*
 * Dialog for picking one register from a combo box that shows each register's Name. The caller
 * must call LoadRegisters before showing it, and that call preselects the first entry. After
 * ShowDialog returns true, SelectedRegister holds the choice, and it stays null on cancel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using MELLATRA.Business.RegisterModels;
using MELLATRA.Controls;

namespace MELLATRA.UserControls.DialogControl
{
    /// <summary>
    /// Interaction logic for CbusSingleDialog.xaml
    /// </summary>
    public partial class CbusSingleDialog : Window
    {
        private List<Business.RegisterModels.Register> _registers;
        private Business.RegisterModels.Register _selectedRegister;


        public Register SelectedRegister
        {
            get { return _selectedRegister; }
        }


        public void LoadRegisters(List<Register> registers)
        {
            _registers = registers;
            this._registersCombo.ItemsSource = _registers;
            this._registersCombo.DisplayMemberPath = "Name";
            // An empty list leaves nothing selected, so accepting it yields a null
            // SelectedRegister.
            if (_registers.Count > 0) _registersCombo.SelectedItem = _registers[0];
        }

        public CbusSingleDialog()
        {
            InitializeComponent();
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            // The next line still runs after DialogResult is set, so the selection is captured
            // before control returns to the caller.
            this.DialogResult = true;

            _selectedRegister = (Business.RegisterModels.Register)_registersCombo.SelectedItem;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
