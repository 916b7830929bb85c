namespace Telerik.Windows.Controls { }
