// Stand-in for the Infragistics Windows Forms suite: only the types 003 uses.
namespace Infragistics.Win { }
