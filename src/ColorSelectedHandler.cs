/// <summary>
/// Handles the choice of a colour in the colour picker, in the palette lists or in the colour
/// editor's drop-down.
/// </summary>
internal delegate void ColorSelectedHandler(object sender, ColorSelectedEventArgs e);
