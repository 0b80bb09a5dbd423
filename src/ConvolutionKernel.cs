/*
 * Holds an integer convolution kernel: a weight matrix with a factor and an offset, plus its two
 * dimensions read once from the array bounds. The static constructor builds five preset 3x3
 * kernels. Clone and the copy constructor make a kernel that shares the same matrix array.
 */
using System.Drawing.Imaging;

internal struct ConvolutionKernel
{
    public readonly static ConvolutionKernel Identity;
    public readonly static ConvolutionKernel BoxBlur;
    public readonly static ConvolutionKernel Sharpen;
    public readonly static ConvolutionKernel Laplacian;
    public readonly static ConvolutionKernel PrewittHorizontal;
    public readonly int[,] Matrix;
    public readonly int Factor;
    public readonly int Offset;
    public readonly int Width;
    public readonly int Height;
    public readonly bool IsSymmetrical;

    /// <summary>
    /// Each preset uses a factor equal to its weight sum when that sum is nonzero: box blur sums to
    /// 9 with factor 9, and sharpen sums to 11-8=3 with factor 3. The Laplacian and Prewitt weights
    /// sum to 0, so they use factor 1 and offset 127.
    /// </summary>
    static ConvolutionKernel()
    {
        int[,] m = new int[,]{{0, 0, 0}
            ,{0, 1, 0}
            ,{0, 0, 0}};
        ConvolutionKernel.Identity = new ConvolutionKernel(m, 1, 0);

        ConvolutionKernel.BoxBlur = new ConvolutionKernel(new int[,]{{1, 1, 1}
            ,{1, 1, 1}
            ,{1, 1, 1}}, 9, 0);

        ConvolutionKernel.Sharpen = new ConvolutionKernel(new int[,]{{0, -2, 0}
            ,{-2, 11, -2}
            ,{0, -2, 0}}, 3, 0);

        ConvolutionKernel.Laplacian = new ConvolutionKernel(new int[,]{
            {-1, 0, -1}
            ,{0, 4, 0}
            ,{-1, 0, -1}}, 1, 127);

        ConvolutionKernel.PrewittHorizontal = new ConvolutionKernel(new int[,]{
            {1, 1, 1}
            ,{0, 0, 0}
            ,{-1, -1, -1}}, 1, 127);
    }


    public ConvolutionKernel(int[,] matrix, int factor, int offset)
    {
        this.Matrix = matrix;
        this.Factor = factor;
        this.Offset = offset;
        // Width is the length of dimension 0 and Height the length of dimension 1; for the 3x3
        // presets both are 3.
        this.Width = matrix.GetUpperBound(0) + 1;
        this.Height = matrix.GetUpperBound(1) + 1;
        this.IsSymmetrical = false;
    }

    public ConvolutionKernel(int[,] matrix, int factor, int offset, bool isSymmetrical)
    {
        this.Matrix = matrix;
        this.Factor = factor;
        this.Offset = offset;
        this.Width = matrix.GetUpperBound(0) + 1;
        this.Height = matrix.GetUpperBound(1) + 1;
        this.IsSymmetrical = isSymmetrical;
    }

    public ConvolutionKernel(ConvolutionKernel matrix)
    {
        // Only the array reference is copied, so changing an element through a clone also changes
        // the original.
        this.Matrix = matrix.Matrix;
        this.Factor = matrix.Factor;
        this.Offset = matrix.Offset;
        this.Width = matrix.Width;
        this.Height = matrix.Height;
        this.IsSymmetrical = matrix.IsSymmetrical;
    }

    public ConvolutionKernel Clone()
    {
        return new ConvolutionKernel(this);
    }
}
