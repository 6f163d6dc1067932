// Stand-in for the Unity engine: the game's assembly, where Unity compiles the plug-ins too, may size renderers.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Assembly-CSharp")]
