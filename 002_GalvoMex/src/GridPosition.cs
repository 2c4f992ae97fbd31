/// <summary>
/// Mutable value type pairing a row and column; assignment copies both fields.
/// </summary>
internal struct GridPosition {
    public int Row;
    public int Column;
}
