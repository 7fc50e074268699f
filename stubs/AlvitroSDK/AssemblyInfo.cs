// Only the tests may set the stand-ins' internal state, such as the premium flag.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
