/// <summary>
/// Holds a 2×2 fixed-point matrix in row-major fields and multiplies it by a 2D column vector: each
/// result component is one row dotted with (x, y).
/// </summary>
public struct FEMatrix2 {
    public Fixed m00, m01;
    public Fixed m10, m11;

    public FEMatrix2(Fixed m00, Fixed m01, Fixed m10, Fixed m11) {
        this.m00 = m00;
        this.m01 = m01;
        this.m10 = m10;
        this.m11 = m11;
    }

    public static FEVector2D operator *(FEMatrix2 m, FEVector2D v) {
        return new FEVector2D(
            m.m00 * v.x + m.m01 * v.y,
            m.m10 * v.x + m.m11 * v.y
            );
    }
}
