using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("EvneRen.ChartControl.Tests")]
