// Stands in for Prism v2's Microsoft.Practices.Composite.Presentation assembly attributes: its bootstrapper
// assembly sets the resolver the regions use.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Microsoft.Practices.Composite.UnityExtensions")]
