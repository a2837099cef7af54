// The game (ZennoVik.exe) reads engine members that are internal to HalflingCore (e.g. SceneRoot.BoundedRenderables).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ZennoVik")]
