// Stand-in for the AlvitroSDK: the assembly attributes of the stand-ins (the Stubs assembly).
// Only the tests may set the stand-ins' internal state, such as the premium flag.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
