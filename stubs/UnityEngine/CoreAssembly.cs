// Lets the player (the host's part) and the tests reach the stand-in engine's bookkeeping.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Player")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]
