/*
 * Draws chart text and images with optional blurred drop shadows, and converts, parses and shifts
 * colors. DrawAlignedText places an optional image next to the text. It shadows that image by
 * recoloring a padded copy with RecolorBitmap, blurring it with ConvolveBitmap and a kernel from
 * GetKernel, then fading it through an alpha color matrix. The text goes through
 * DrawShadowedString, which renders, blurs and fades the glyphs the same way. ConvolveBitmap
 * relies on the clamp table filled by the static constructor and on the offset tables from the two
 * kernel-array helpers. GetKernel caches kernels by sigma in one shared dictionary.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using DeployLX.Licensing.v3;
using EvneRen.ChartControl.Properties;

internal sealed class ColorCodec
{
	/// <summary>
	/// Kernel cache keyed by the boxed float sigma and never emptied. GetKernel reads it without a
	/// lock and writes it only inside its lock.
	/// </summary>
	private static HybridDictionary s_sAveragingKernels = new HybridDictionary(64);
	// the color matrix to be used to adjust the alpha of the image
	// alpha = .A
	// red   = .R
	// green = .G
	// blue  = .B
	private static readonly float[][] s_sElementAdjustmentColorMatrixArray = new float[][]{
		new float[]{1,0,0,0,0},
		new float[]{0,1,0,0,0},
		new float[]{0,0,1,0,0},
		new float[]{0,0,0,1,0},
		new float[]{0,0,0,0,1}
	};

	// Initialize the table that is used to speed up
	// overflow brightening
	static readonly byte[] s_sOverBrightRamp			= new byte[768];

	/// <summary>
	/// All members are static, so the private constructor stops instances from being created.
	/// </summary>
	private ColorCodec(){}

	/// <summary>
	/// Fills s_sOverBrightRamp so entry i holds i - 255 clamped to 0..255: i=0 gives 0, i=300 gives
	/// 45, i=600 gives 255. ConvolveBitmap indexes from entry 255, so any channel value from -255
	/// to 512 maps to a clamped byte.
	/// </summary>
	static ColorCodec()
	{
		int i, n;

		// overbright table
		for(i = 0; i < 768; i++)
		{
			n = i - 255;

			s_sOverBrightRamp[i] = (byte)( n < 0 ? 0 : (n > 255 ? 255 : n) );
		}
	}

	/// <summary>
	/// Whole-bitmap clips return Clone(), which keeps the source's own pixel format and ignores
	/// pixelFormat. Other clips copy the clipRect region into a new bitmap at the origin. A failure
	/// while drawing returns null rather than throwing, but a failure constructing the bitmap
	/// propagates. The caller owns the result.
	/// </summary>
	public static Bitmap CropBitmap(Bitmap bmp, Rectangle clipRect, PixelFormat pixelFormat)
	{
		if(clipRect.X == 0 && clipRect.Y == 0 && clipRect.Width==bmp.Width && clipRect.Height==bmp.Height)
		{
			return bmp.Clone() as Bitmap;
		}

		Bitmap bmpClipped = new Bitmap(clipRect.Width, clipRect.Height, pixelFormat);

		try
		{
			using(Graphics g = Graphics.FromImage(bmpClipped))
			{
				g.DrawImage(
					bmp, 
					new Rectangle(0,0,clipRect.Width, clipRect.Height), 
					clipRect,
					GraphicsUnit.Pixel
					);
			}
		}
		catch
		{
			if(bmpClipped != null)
			{
				bmpClipped.Dispose();
			}
			bmpClipped = null;
		}

		return bmpClipped;
	}

	/// <summary>
	/// Returns an adjust bitmap with the specified alpha value.
	/// </summary>
	/// <param name="image"></param>
	/// <param name="alpha"></param>
	/// <returns></returns>
	public static Bitmap ApplyOpacity(Image image, int alpha)
	{
		// Always produces a 32bpp ARGB copy, whatever the source format.
		Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
		ColorMatrix cm = new ColorMatrix(s_sElementAdjustmentColorMatrixArray);

		using(ImageAttributes ia = new ImageAttributes())
		{
			// Only the alpha-to-alpha cell changes, so colors pass through and alpha is scaled.
			// For example, alpha 128 scales an opaque pixel's alpha by about 0.502, to roughly
			// 128.
			cm[3,3] = alpha / 255f;
			ia.ClearColorMatrix();
			ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

			using(Graphics g = Graphics.FromImage(bitmap))
			{
				g.DrawImage(image, new Rectangle(0, 0, bitmap.Width, bitmap.Height), 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, ia);
			}
		}

		return bitmap;
	}

	/// <summary>
	/// Replaces every pixel's RGB with clr's RGB and keeps only the alpha bits that alphaMask
	/// allows. With createNewBitmap true, the result goes into a new bitmap that is returned and
	/// owned by the caller. Otherwise bmp32 is rewritten in place and the return value is null,
	/// because bmpMask is never assigned.
	/// </summary>
	public static unsafe Bitmap RecolorBitmap(Bitmap bmp32, Color clr, bool createNewBitmap)
	{
		Bitmap bmpMask = null;
		BitmapData bmpDataSrc = null;
		BitmapData bmpDataMask = null;

		try
		{
			if(createNewBitmap)
			{
				// create a copy of our bitmap (necessary to prevent corruption)
				bmpMask = new Bitmap(bmp32.Width, bmp32.Height, PixelFormat.Format32bppArgb);
				bmpDataSrc = bmp32.LockBits(new Rectangle(0, 0, bmp32.Width, bmp32.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				bmpDataMask = bmpMask.LockBits(new Rectangle(0, 0, bmp32.Width, bmp32.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			}
			else
			{
				bmpDataSrc = bmp32.LockBits(new Rectangle(0, 0, bmp32.Width, bmp32.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
				bmpDataMask = bmpDataSrc;
			}
   
			//get the start address from the scan0 properties
			IntPtr ptrScan0 = bmpDataSrc.Scan0;

			// create an unsafe pointer to our images
			int* pClr = (int*)ptrScan0.ToPointer();
			int* pClrMask = (int*)bmpDataMask.Scan0.ToPointer();

			// Stride is in bytes and the pointers step by int, so both values are counted in
			// 4-byte pixels. offset is the row padding skipped after each row.
			int stride = bmpDataSrc.Stride / 4;
			int offset = stride - bmp32.Width;
			int width = bmp32.Width;
			int height = bmp32.Height;

			// Packs RGB into an int in the same layout that a little-endian 32bpp ARGB pixel has
			// in memory. For example, R=0x10, G=0x20, B=0x30 gives 0x00102030.
			int bgr = ((clr.R << 16) | (clr.G << 8) | clr.B);
			// The mask is combined with the source alpha by bitwise AND, not by scaling. With
			// A=0x80, source alpha 0xFF becomes 0x80 and 0x7F becomes 0x00. With A=255 the source
			// alpha is kept unchanged.
			int alphaMask = clr.A == 255 ? unchecked((int)0xFF000000) : (clr.A << 24);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					*pClrMask = ((*pClr) & alphaMask) | bgr;

					pClr++;
					pClrMask++;
				}

				pClr += offset;
				pClrMask += offset;
			}
		}
		catch (Exception)
		{
			// Unlocks and disposes the new bitmap, then nulls bmpDataMask so the finally block
			// does not unlock it a second time. In in-place mode bmpMask is null, and only the
			// finally block's unlock of bmp32 runs.
			if(bmpMask != null)
			{
				if(bmpDataMask != null)
				{
					bmpMask.UnlockBits(bmpDataMask);
					bmpDataMask = null;
				}

				if(createNewBitmap)
				{
					bmpMask.Dispose();
				}
			}

			throw;
		}
		finally
		{
			// Unlock the bits
			if(bmpDataSrc != null)
			{
				bmp32.UnlockBits(bmpDataSrc);
			}

			// The bmpMask check keeps in-place mode, where bmpDataMask is the same object as
			// bmpDataSrc, from unlocking bmp32 twice.
			if(bmpDataMask != null && bmpMask != null)
			{
				bmpMask.UnlockBits(bmpDataMask);
			}
		}

		return bmpMask;
	}

	/// <summary>
	/// Returns a new 32bpp ARGB bitmap owned by the caller and leaves bmp32 unchanged. For a
	/// symmetrical kernel it runs a second pass over the first pass's result with rotated offsets,
	/// which turns a one-row kernel into a 2D blur. Taps that fall outside the bitmap remove their
	/// weight from both divisors, so edges renormalize instead of darkening.
	/// </summary>
	public static unsafe Bitmap ConvolveBitmap(Bitmap bmp32, ConvolutionKernel kernel)
	{
		try
		{
			// If reading the table raises VerificationException, the method falls back to
			// returning an unblurred clone.
			_ = s_sOverBrightRamp[255];
		}
		catch (VerificationException)
		{
			return bmp32.Clone() as Bitmap;
		}
		Bitmap bmpTarget = null, bmpSource = null;
		BitmapData bmpDataSrc = null, bmpDataTarget = null;

		try
		{
			bmpTarget = new Bitmap(bmp32.Width, bmp32.Height, PixelFormat.Format32bppArgb);
			bmpDataSrc = bmp32.LockBits(new Rectangle(0, 0, bmp32.Width, bmp32.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			bmpDataTarget = bmpTarget.LockBits(new Rectangle(0, 0, bmp32.Width, bmp32.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

			int kW = kernel.Width;
			int kH = kernel.Height;
			// These are the tap counts on each side of the center. For example, a width of 5 gives
			// 2 taps left and 2 right.
			int kWH = kW >> 1;
			int kHH = kH >> 1;

			int bitmapHeight = bmp32.Height;
			int bitmapWidth	= bmp32.Width;

			// offset is the row padding in bytes for the byte pointers, and offsetQ is the same
			// padding in ints for pClrTargetTest.
			int offset = bmpDataSrc.Stride - (bmp32.Width << 2);
			int offsetQ = offset >> 2;
			int stride = bmpDataSrc.Stride;

			// offsets[x, y] is the byte distance from the current pixel to kernel tap (x, y).
			int[,] offsets	= CreateKernalOffsetsArray(kernel, stride);
			int[,] offsetsRotated = null;

			int factor		= kernel.Factor;
			int bias		= kernel.Offset;

			if (kernel.IsSymmetrical)
			{
				offsetsRotated = CreateKernelArray(kernel, stride);
			}

			// split the kernel into rows
			int[][] kelRows = new int[kH][];
			// Copies Matrix[x, y] into jagged rows so the inner loop indexes a single array per
			// kernel row.
			for (int yy = 0; yy < kH; yy++)
			{
				int[] ints = new int[kW];
				for (int xx = 0; xx < kW; xx++)
				{
					ints[xx] = kernel.Matrix[xx, yy];
				}
				kelRows[yy] = ints;
			}

			int[][] offsetRows = new int[kH][];
			for (int yy = 0; yy < kH; yy++)
			{
				int[] ints = new int[kW];
				for (int xx = 0; xx < kW; xx++)
				{
					ints[xx] = offsets[xx, yy];
				}
				offsetRows[yy] = ints;
			}

			// Pinning at entry 255 lets a negative index reach back into the table. Each channel
			// result, sum/divisor + bias, must stay within -255..512.
			fixed (byte* fixedOverBrightness = &s_sOverBrightRamp[255])
			{
				// create an unsafe pointer to our images
				byte* pClr		= (byte*)bmpDataSrc.Scan0.ToPointer();
				byte* pClrTarget= (byte*)bmpDataTarget.Scan0.ToPointer();
				// Despite its name, this pointer reads the source image as whole ints. A tap whose
				// entire ARGB value is zero gets special treatment, and zz >> 2 converts the tap's
				// byte offset to an int offset.
				int* pClrTargetTest = (int*)pClr;

				for (int y = 0; y < bitmapHeight; y++)
				{
					int top = y - kHH;
					for (int x = 0; x < bitmapWidth; x++)
					{
						int cBlue = 0, cGreen = 0, cRed = 0, cAlpha = 0;
						int divisor = factor;
						int alphaDivisor = factor;
						for (int yy = 0; yy < kH; yy++)
						{
							int[] kk = kelRows[yy];
							int JJ = top + yy;

							// When the tap row is above or below the image, that whole kernel
							// row's weight is dropped from both divisors.
							if (JJ < 0 || JJ >= bitmapHeight)
							{
								for (int xx = 0; xx < kW; xx++)
								{
									int z = kk[xx];
									divisor -= z;
									alphaDivisor -= z;
								}
							}
							else
							{
								int[] ker = offsetRows[yy];
								int left = x - kWH;
								for (int xx = 0; xx < kW; xx++)
								{
									int zz = ker[xx];
									int z = kk[xx];

									int II = left + xx;

									// A tap column outside the image likewise drops its weight
									// from both divisors.
									if (II < 0 || II >= bitmapWidth)
									{
										divisor -= z;
										alphaDivisor -= z;
									}
									else if (pClrTargetTest[zz >> 2] == 0)
									{
										// An all-zero pixel lowers only the color divisor, so
										// colors average over non-empty neighbors while alpha
										// still fades. For example, with weights 1,2,1 (factor 4),
										// an opaque red center and empty neighbors, red = 255*2/2
										// = 255 but alpha = 255*2/4 = 127.
										divisor -= z;
									}
									else
									{
										cBlue += pClr[zz] * z;
										cGreen += pClr[zz + 1] * z;
										cRed += pClr[zz + 2] * z;
										cAlpha += pClr[zz + 3] * z;
									}
								}
							}
						}
						// scale our values down
						if (divisor < 1)
						{
							// Every tap may have been dropped, so the divisors are clamped to 1 to
							// avoid dividing by zero.
							divisor = 1;
						}
						if (alphaDivisor < 1)
						{
							alphaDivisor = 1;
						}
						// The bias is added after dividing, and the ramp lookup below clamps the
						// result to a byte.
						cBlue = cBlue / divisor + bias;
						cGreen = cGreen / divisor + bias;
						cRed = cRed / divisor + bias;
						cAlpha = cAlpha / alphaDivisor + bias;

						// update our target now
						*(pClrTarget + 0) = fixedOverBrightness[cBlue];
						*(pClrTarget + 1) = fixedOverBrightness[cGreen];
						*(pClrTarget + 2) = fixedOverBrightness[cRed];
						*(pClrTarget + 3) = fixedOverBrightness[cAlpha];

						pClr += 4;
						pClrTarget += 4;
						pClrTargetTest++;
					}

					// Skips the row padding so each row starts at the next scan line.
					pClrTargetTest += offsetQ;
					pClr += offset;
					pClrTarget += offset;
				}// end of y loop

				// The first pass's output becomes the source. The original is unlocked now, and
				// bmpSource keeps the intermediate bitmap so that the finally block unlocks and
				// disposes it.
				if (kernel.IsSymmetrical)
				{
					// unlock
					bmp32.UnlockBits(bmpDataSrc);

					// set our source bitmap
					bmpSource = bmpTarget;

					// create a new bitmap target
					bmpTarget = new Bitmap(bmp32.Width, bmp32.Height, PixelFormat.Format32bppArgb);

					// swap our pointers now
					bmpDataSrc = bmpDataTarget;
					bmpDataTarget = bmpTarget.LockBits(new Rectangle(0, 0, bmp32.Width, bmp32.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
					pClr = (byte*)bmpDataSrc.Scan0.ToPointer();
					pClrTarget = (byte*)bmpDataTarget.Scan0.ToPointer();
					pClrTargetTest = (int*)pClr;

					// Rebuilds the tap offsets from the swapped-dimension table. For a one-row
					// kernel this makes each tap step by whole rows, so the second pass runs
					// vertically.
					offsetRows = new int[kH][];
					for (int yy = 0; yy < kH; yy++)
					{
						int[] ints = new int[kW];
						for (int xx = 0; xx < kW; xx++)
						{
							ints[xx] = offsetsRotated[yy, xx];
						}
						offsetRows[yy] = ints;
					}

					kelRows = new int[kW][];
					for (int yy = 0; yy < kH; yy++)
					{
						int[] ints = new int[kW];
						for (int xx = 0; xx < kW; xx++)
						{
							ints[xx] = kernel.Matrix[xx, yy];
						}
						kelRows[yy] = ints;
					}

					// The roles of the loop indices are exchanged. Each kernel row is now tested
					// against columns (II) and each tap against rows (JJ), matching the rotated
					// offsets.
					for (int y = 0; y < bitmapHeight; y++)
					{
						int top = y - kWH;
						for (int x = 0; x < bitmapWidth; x++)
						{
							int cBlue = 0, cGreen = 0, cRed = 0, cAlpha = 0;
							int divisor = factor;
							int alphaDivisor = factor;
							int left = x - kHH;
							for (int xx = 0; xx < kH; xx++)
							{
								int[] kk = kelRows[xx];
								int II = left + xx;
								if (II < 0 || II >= bitmapWidth)
								{
									for (int yy = 0; yy < kW; yy++)
									{
										int z = kk[yy];
										divisor -= z;
										alphaDivisor -= z;
									}
								}
								else
								{
									int[] ker = offsetRows[xx];
									for (int yy = 0; yy < kW; yy++)
									{
										int zz = ker[yy];
										int cK = kk[yy];

										int JJ = top + yy;

										if (JJ < 0 || JJ >= bitmapHeight)
										{
											divisor -= cK;
											alphaDivisor -= cK;
										}
										else if (pClrTargetTest[zz >> 2] == 0)
										{
											divisor -= cK;
										}
										else
										{
											cBlue += pClr[zz] * cK;
											cGreen += pClr[zz + 1] * cK;
											cRed += pClr[zz + 2] * cK;
											cAlpha += pClr[zz + 3] * cK;
										}
									}
								}
							}
							// scale our values down
							if (divisor < 1)
							{
								divisor = 1;
							}
							if (alphaDivisor < 1)
							{
								alphaDivisor = 1;
							}

							cBlue = cBlue / divisor + bias;
							cGreen = cGreen / divisor + bias;
							cRed = cRed / divisor + bias;
							cAlpha = cAlpha / alphaDivisor + bias;

							// update our target now
							*(pClrTarget + 0) = fixedOverBrightness[cBlue];
							*(pClrTarget + 1) = fixedOverBrightness[cGreen];
							*(pClrTarget + 2) = fixedOverBrightness[cRed];
							*(pClrTarget + 3) = fixedOverBrightness[cAlpha];

							pClr += 4;
							pClrTarget += 4;
							pClrTargetTest++;
						}

						pClrTargetTest += offsetQ;
						pClr += offset;
						pClrTarget += offset;
					}
				}
			}
		}
		catch(Exception)
		{
			// Disposes the partial target and rethrows. bmpDataTarget is nulled so the finally
			// block does not unlock it again, while the source is still unlocked there.
			if(bmpTarget != null)
			{
				if(bmpDataTarget != null)
				{
					bmpTarget.UnlockBits(bmpDataTarget);
					bmpDataTarget = null;
				}
				bmpTarget.Dispose();
			}

			throw;
		}
		finally
		{
			// unlock
			if(bmpDataSrc != null)
			{
				// bmpDataSrc belongs to bmp32 after the first pass only. After the second pass it
				// belongs to the intermediate bitmap, which is unlocked and disposed here.
				if(bmpSource == null)
				{
					bmp32.UnlockBits(bmpDataSrc);
				}
				else
				{
					bmpSource.UnlockBits(bmpDataSrc);
					bmpSource.Dispose();
				}
			}
			if(bmpDataTarget != null)
			{
				bmpTarget.UnlockBits(bmpDataTarget);
			}			
		}

		return bmpTarget;
	}

	#region OverBrightness Methods

	/// <summary>
	/// Create an array of offsets that are used to generate our kernel
	/// </summary>
	/// <param name="kernel"></param>
	/// <param name="stride"></param>
	/// <returns></returns>
	static private int[,] CreateKernalOffsetsArray(ConvolutionKernel kernel, int stride)
	{
		// Gives each tap its byte offset as (y - kHH) * stride + (x - kWH) * 4. For example, with
		// width 3, height 1 and stride 400, the offsets are -4, 0, 4.
		int kW = kernel.Width;
		int kH = kernel.Height;

		int[,] offsets = new int[kW, kH];

		int kWH = kW >> 1;
		int kHH = kH >> 1;

		for(int x = 0; x < kW; x++)
		{
			for(int y = 0; y < kH; y++)
			{
				offsets[x, y]	= (y - kHH) * stride
					+ ((x - kWH) << 2);

			}
		}

		return offsets;
	}

	/// <summary>
	/// Create an array of offsets with the kernel's width and height swapped,
	/// used for the second pass of a symmetrical kernel
	/// </summary>
	/// <param name="kernel"></param>
	/// <param name="stride"></param>
	/// <returns></returns>
	static private int[,] CreateKernelArray(ConvolutionKernel kernel, int stride)
	{
		// Uses the same formula with width and height exchanged, in an array sized [Height,
		// Width]. For a kernel of height 1 and width 3 at stride 400, the offsets are -400, 0,
		// 400.
		int kW = kernel.Height;
		int kH = kernel.Width;

		int[,] ker = new int[kW, kH];

		int kWH = kW >> 1;
		int kHH = kH >> 1;

		for(int x = 0; x < kW; x++)
		{
			for(int y = 0; y < kH; y++)
			{
				ker[x, y] = (y - kHH) * stride
					+ ((x - kWH) << 2);
			}
		}

		return ker;
	}

	#endregion

	/// <summary>
	/// Returns a kernel to use for averaging.
	/// </summary>
	/// <param name="sigma"></param>
	/// <returns></returns>
	public static ConvolutionKernel GetKernel(float sigma) 
	{
		// This unlocked read is the fast path. A miss is checked again under the lock, so
		// concurrent callers build and store each sigma's kernel only once.
		object oKernel = s_sAveragingKernels[sigma];
		if(oKernel != null)
		{
			return (ConvolutionKernel)oKernel;
		}

		lock(typeof(ColorCodec))
		{
			oKernel = s_sAveragingKernels[sigma];
			if(oKernel == null)
			{
				int nSize = 0;

				// The size is sigma rounded up and then made odd, so there is a center tap. Sigma
				// 4 gives 5 and sigma 2.3 gives 3.
				int iSizeX = (int)Math.Ceiling(sigma);
				if ((iSizeX & 1) == 0)
					iSizeX++;

				int[,] file = new int[iSizeX,1];

				double value2	= 2f * sigma;
				// The weights are Gaussian-like values scaled by 10000 and rounded to ints. For
				// sigma 4, ipi is about 397.9 and the kernel is 241, 351, 398, 351, 241, which sum
				// to 1582.
				double ipi		= (double)(1.0 / (value2 * Math.PI)) * (double)10000.0;
				int weight	= iSizeX >> 1;

				// We utilize the fact that the value is symmetric
				// to speed up the calculation
				for (int i = 1; i <= weight; i++) 
				{
					int z = (int)Math.Round(ipi * Math.Pow(Math.E, (double)(-(i * i) / (value2))));

					file[ i + weight, 0] = z;
					file[ weight - i, 0] = z;

					nSize += z;
					nSize += z;
				}

				// handle the center element
				int t = (int)Math.Round(ipi * Math.Pow(Math.E, 0.0));
				file[weight, 0] = t;

				nSize += t;

				// make sure we aren't dividing by zero
				if(nSize == 0)
				{
					// nSize is zero only if every weight rounds to zero, which happens for very
					// large sigma.
					nSize = 1;
				}

				// do we need to shrink our array
				for(int i = 0; i < iSizeX; i++)
				{
					// Finds the first non-zero weight and trims that many entries from both ends,
					// since the weights mirror each other. For example, 7 weights with zero ends
					// become 5. If every weight is zero, nothing is trimmed.
					if(file[i, 0] != 0)
					{
						// if it is the first element
						// then no shrinkage is required
						if(i == 0)
						{
							break;
						}

						// create our new array
						int[,] newFile = new int[iSizeX-i-i, 1];
						for(int j = 0; j < iSizeX-i-i; j++)
						{
							newFile[j, 0] = file[j+i, 0];
						}

						// save the file
						file = newFile;

						// break us out
						break;
					}
				}

				// The kernel is stored before the lock is released, so later callers take the
				// lock-free path.
				oKernel = new ConvolutionKernel(file, nSize, 0, true);
				s_sAveragingKernels[sigma] = oKernel;
			}
		}

		return (ConvolutionKernel)oKernel;
	}

	/// <summary>
	/// Draws the text, preceded by a blurred drop shadow when one is enabled
	/// </summary>
	public static void DrawShadowedString(Graphics g, string text, Font font, Brush brush, RectangleF rect, DropShadow shadow, StringFormat format)
	{
		// Empty text draws nothing, not even a shadow.
		if (text == null || text.Length == 0)
		{
			return;
		}

		if (shadow != null && shadow.Enabled)
		{
			g.MeasureString(text, font, new SizeF(rect.Width, rect.Height), format);

			// Half the shadow size, bumped to odd: size 6 keeps 3, while size 8 gives 4, which
			// becomes 5. The glyphs are drawn this far in from the corner so the blur has room on
			// the top and left.
			int margin = shadow.Size / 2;
			if ((margin & 1) == 0)
			{
				margin++;
			}

			int size = shadow.Size;
			using (Bitmap bmpText = new Bitmap(
				(int)Math.Ceiling(rect.Width + size),
				(int)Math.Ceiling(rect.Height + size + size),
				PixelFormat.Format32bppArgb))
			{
				bmpText.MakeTransparent(Color.White);
				using (Graphics gText = Graphics.FromImage(bmpText))
				{
					using (Brush brushShadow = new SolidBrush(shadow.Color))
					{
						// Copies the target's rendering settings so the shadow glyphs match the
						// final text.
						gText.TextRenderingHint = g.TextRenderingHint;
						gText.SmoothingMode = g.SmoothingMode;
						gText.CompositingMode = g.CompositingMode;
						gText.CompositingQuality = g.CompositingQuality;
						gText.DrawString(text, font, brushShadow, new RectangleF(margin, margin, rect.Width, rect.Height), format);
					}
				}

				// The shadow size is used as the sigma of the blur kernel. The blurred copy is
				// disposed once drawn.
				using (Bitmap bmpShadow = ConvolveBitmap(bmpText, GetKernel((float)shadow.Size)))
				{
					ColorMatrix cm = new ColorMatrix(s_sElementAdjustmentColorMatrixArray);

					using (ImageAttributes ia = new ImageAttributes())
					{
						// Fades the blurred shadow by its opacity through the alpha cell, as
						// ApplyOpacity does.
						cm[3, 3] = shadow.Opacity / 255f;
						ia.ClearColorMatrix();
						ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

						// Subtracting the margin lines the blurred glyphs up with the real text,
						// shifted by the shadow offset.
						g.DrawImage(bmpShadow, new Rectangle(
							(int)Math.Round(rect.X + shadow.OffsetX - margin),
							(int)Math.Round(rect.Y + shadow.OffsetY - margin),
							bmpShadow.Width, bmpShadow.Height), 0, 0, bmpShadow.Width, bmpShadow.Height, GraphicsUnit.Pixel, ia);
					}
				}
			}
		}

		// The real text is drawn last so it sits on top of the shadow, and it is drawn even when
		// no shadow is enabled.
		g.DrawString(text, font, brush, rect, format);
	}

	public static string ColorToString(Color clr)
	{
		// Known colors round-trip by name. Other colors use one of two resource formats, with
		// alpha included only when it is not 255.
		if(clr.IsKnownColor)
		{
			return clr.Name;
		}
		if(clr.A == 255)
		{
			return string.Format(Resources.GraphicsManager_3Result, clr.R, clr.G, clr.B);
		}
		else
		{
			return string.Format(Resources.GraphicsManager_4Result, clr.R, clr.G, clr.B, clr.A);
		}
	}

	public static Color ParseColor(string clr)
	{
		// A null string yields Color.Empty rather than throwing.
		if (clr == null)
			return Color.Empty;

		if(clr.StartsWith(Resources.GraphicsManager_HEX))
		{
			// Reads two-digit hex pairs starting at index 1. Alpha defaults to 255 and is read
			// from a fourth pair only when the string is 9 characters long. Bad hex throws from
			// int.Parse.
			int r = int.Parse(clr.Substring(1,2), System.Globalization.NumberStyles.HexNumber);
			int g = int.Parse(clr.Substring(3,2), System.Globalization.NumberStyles.HexNumber);
			int b = int.Parse(clr.Substring(5,2), System.Globalization.NumberStyles.HexNumber);
			int a = 255;
			if(clr.Length == 9)
			{
				a = int.Parse(clr.Substring(7,2), System.Globalization.NumberStyles.HexNumber);
			}
			return Color.FromArgb(a,r,g,b);
		}
		else
		{
			// Anything without the prefix is treated as a color name.
			return Color.FromName(clr);
		}
	}

	public static StringFormat ApplyAlignment(StringFormat clone, ContentAlignment align)
	{
		// Works on a copy, so the passed format is not modified and the caller owns the result.
		StringFormat format = new StringFormat(clone);
		if (align == ContentAlignment.TopCenter
			|| align == ContentAlignment.TopLeft
			|| align == ContentAlignment.TopRight)
		{
			format.LineAlignment = StringAlignment.Near;
		}
		if (align == ContentAlignment.MiddleCenter
			|| align == ContentAlignment.MiddleLeft
			|| align == ContentAlignment.MiddleRight)
		{
			format.LineAlignment = StringAlignment.Center;
		}
		if (align == ContentAlignment.BottomCenter
			|| align == ContentAlignment.BottomLeft
			|| align == ContentAlignment.BottomRight)
		{
			format.LineAlignment = StringAlignment.Far;
		}
		if (align == ContentAlignment.TopCenter
			|| align == ContentAlignment.MiddleCenter
			|| align == ContentAlignment.BottomCenter)
		{
			format.Alignment = StringAlignment.Center;
		}
		if (align == ContentAlignment.TopLeft
			|| align == ContentAlignment.MiddleLeft
			|| align == ContentAlignment.BottomLeft)
		{
			format.Alignment = StringAlignment.Near;
		}
		if (align == ContentAlignment.TopRight
			|| align == ContentAlignment.MiddleRight
			|| align == ContentAlignment.BottomRight)
		{
			format.Alignment = StringAlignment.Far;
		}

		// Clears NoWrap and FitBlackBox so text laid out with this format can wrap.
		format.FormatFlags &= ~(
			StringFormatFlags.NoWrap |
			StringFormatFlags.FitBlackBox
			);

		return format;
	}

	public static Color OffsetColorChannels(Color color, int adjust)
	{
		// Adds the same amount to each channel, then clamps each to 0..255 and keeps alpha. For
		// example, R=250 with adjust 10 gives 255.
		int r = color.R + (adjust * 1000) / 1000;
		int g = color.G + (adjust * 1000) / 1000;
		int b = color.B + (adjust * 1000) / 1000;

		return Color.FromArgb(color.A
		, r < 0 ? 0 : ((r > 255) ? 255 : r)
		, g < 0 ? 0 : ((g > 255) ? 255 : g)
		, b < 0 ? 0 : ((b > 255) ? 255 : b)
		);
	}

	public static Color BrightenColor(Color color, int adjust)
	{
		int r = color.R;
		int g = color.G;
		int b = color.B;

		byte nr = BrightenChannel(r, adjust);
		byte ng = BrightenChannel(g, adjust);
		byte nb = BrightenChannel(b, adjust);
		return Color.FromArgb(color.A, nr, ng, nb);
	}

	private static byte BrightenChannel(int val, int adjust)
	{
		// Scales the channel by 255/(255 - adjust). For adjust 51 the factor is 1.25, so 200
		// becomes 250 and 220 becomes 275, clamped to 255. An adjust of 255 divides by zero.
		int nTemp = (val * 255) / (255 - adjust);

		if (nTemp > 255)
			return 255;
		else
			return (byte)nTemp;
	}

	public static Color DarkenColor(Color color, int adjust)
	{
		int r = color.R;
		int g = color.G;
		int b = color.B;

		// The inverted value becomes the divisor in DarkenChannel, so an adjust of 255 divides by
		// zero there.
		adjust = 255 - adjust;
		
		int nr = DarkenChannel(r, adjust);
		int ng = DarkenChannel(g, adjust);
		int nb = DarkenChannel(b, adjust);

		return Color.FromArgb(color.A, nr, ng, nb);
	}

	private static byte DarkenChannel(int val, int adjust)
	{
		// Scales the distance from white. With adjust 204 (input 51), 100 becomes 255 - 39525/204
		// = 62. White stays 255 and 0 clamps to 0.
		int nTemp = 255 - ((255 * (255 - val)) / adjust);

		if (nTemp<0)
			return 0;
		else
			return (byte)nTemp;
	}

	/// <summary>
	/// Draws text in bounds offset by (x, y), with an optional image and drop shadow. When
	/// imageOnLeft is false the image sits to the left of the text, and when it is true the image
	/// is stacked above the text. Empty text returns before anything is drawn. A null font or empty
	/// bounds throws.
	/// </summary>
	public static void DrawAlignedText(Graphics g, string text
		, Color clr, Font font, ContentAlignment align, int x, int y, Image img
		, bool imageOnLeft, DropShadow shadow, Rectangle bounds, bool forceNoTrim)
	{
		if (text == null || text.Length == 0)
		{
			return;
		}

		if (font == null)
		{
			throw new ArgumentNullException("font", "Parameter can not be null.");
		}

		if (bounds == Rectangle.Empty)
		{
			throw new ArgumentNullException("virtualRectangle", "Parameter can not be null.");
		}

		StringFormat format = new StringFormat(StringFormat.GenericTypographic);

		// Russian characters take up a ton of space and require 'NoClip' to be
		// drawn properly
		format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces
			| StringFormatFlags.NoClip;

		// Clear all of the clipping
		format.FormatFlags &= ~(
			StringFormatFlags.NoWrap |
			StringFormatFlags.LineLimit
			);
		// Trimming is off, and wrapping is allowed unless forceNoTrim sets NoWrap below.
		format.Trimming = StringTrimming.None;
		// An ampersand in the text is rendered as an underline under the next character rather
		// than drawn.
		format.HotkeyPrefix = HotkeyPrefix.Show;

		if (forceNoTrim)
		{
			format.FormatFlags |= StringFormatFlags.NoWrap;
		}

		// TopLeft and any unlisted value keep the Near alignment that the copied format starts
		// with.
		switch (align)
		{
			case ContentAlignment.TopCenter:
				format.Alignment = StringAlignment.Center;
				break;
			case ContentAlignment.TopRight:
				format.Alignment = StringAlignment.Far;
				break;
			case ContentAlignment.MiddleLeft:
				format.LineAlignment = StringAlignment.Center;
				break;
			case ContentAlignment.MiddleCenter:
				format.LineAlignment = StringAlignment.Center;
				format.Alignment = StringAlignment.Center;
				break;
			case ContentAlignment.MiddleRight:
				format.LineAlignment = StringAlignment.Center;
				format.Alignment = StringAlignment.Far;
				break;
			case ContentAlignment.BottomLeft:
				format.LineAlignment = StringAlignment.Far;
				break;
			case ContentAlignment.BottomCenter:
				format.LineAlignment = StringAlignment.Far;
				format.Alignment = StringAlignment.Center;
				break;
			case ContentAlignment.BottomRight:
				format.LineAlignment = StringAlignment.Far;
				format.Alignment = StringAlignment.Far;
				break;
		}

		bounds.Offset(x, y);

		if (img != null)
		{
			// The measured text size is used to place the image relative to the text block.
			SizeF sizeF = String.IsNullOrEmpty(text) ? SizeF.Empty : g.MeasureString(text, font, bounds.Size, format);
			Size size = new Size((int)Math.Ceiling(sizeF.Width), (int)Math.Ceiling(sizeF.Height));
			int loc_x = 0, loc_y = 0;

			if (!imageOnLeft)
			{
				// Adds a 2-pixel gap between image and text, but only when the text has width.
				int padding = size.Width > 0 ? 2 : 0;

				switch (align)
				{
					case ContentAlignment.TopLeft:
						loc_x = 0;
						// For Top alignments the image is centered on the measured text height,
						// not on the bounds.
						loc_y = (size.Height - img.Height) / 2;
						break;
					case ContentAlignment.TopCenter:
						loc_x = (bounds.Width - size.Width - img.Width) / 2 - padding;
						loc_y = (size.Height - img.Height) / 2;
						break;
					case ContentAlignment.TopRight:
						loc_x = bounds.Width - size.Width - img.Width - padding * 2;
						loc_y = (size.Height - img.Height) / 2;
						break;
					case ContentAlignment.MiddleLeft:
						loc_x = 0;
						loc_y = (bounds.Height - img.Height) / 2;
						break;
					case ContentAlignment.MiddleCenter:
						loc_x = (bounds.Width - size.Width - img.Width) / 2 - padding;
						loc_y = (bounds.Height - img.Height) / 2;
						break;
					case ContentAlignment.MiddleRight:
						loc_x = bounds.Width - size.Width - img.Width - 4;
						loc_y = (bounds.Height - img.Height) / 2;
						break;
					case ContentAlignment.BottomLeft:
						loc_x = 0;
						loc_y = bounds.Height - size.Height - (img.Height - size.Height) / 2;
						break;
					case ContentAlignment.BottomCenter:
						loc_x = (bounds.Width - size.Width - img.Width) / 2 - padding;
						loc_y = bounds.Height - size.Height + (size.Height - img.Height) / 2;
						break;
					case ContentAlignment.BottomRight:
						loc_x = bounds.Width - size.Width - img.Width - padding * 2;
						loc_y = bounds.Height - size.Height + (size.Height - img.Height) / 2;
						break;
				}

				// The shadow pushes the image down by half its size. This is undone by the bounds
				// shift below, so only the text moves up.
				if (shadow != null && shadow.Enabled)
					loc_y += shadow.Size / 2;
			}
			else
			{
				switch (align)
				{
					case ContentAlignment.TopLeft:
						loc_x = (size.Width - img.Width) / 2;
						loc_y = 0;
						break;
					case ContentAlignment.TopCenter:
						loc_x = (bounds.Width - img.Width) / 2;
						loc_y = 0;
						break;
					case ContentAlignment.TopRight:
						loc_x = bounds.Width - size.Width + (size.Width - img.Width) / 2;
						loc_y = 0;
						break;
					case ContentAlignment.MiddleLeft:
						loc_x = (size.Width - img.Width) / 2;
						loc_y = (bounds.Height - img.Height - size.Height) / 2;
						break;
					case ContentAlignment.MiddleCenter:
						loc_x = (bounds.Width - img.Width) / 2;
						loc_y = (bounds.Height - img.Height - size.Height) / 2;
						break;
					case ContentAlignment.MiddleRight:
						loc_x = bounds.Width - size.Width + (size.Width - img.Width) / 2;
						loc_y = (bounds.Height - img.Height - size.Height) / 2;
						break;
					case ContentAlignment.BottomLeft:
						loc_x = (size.Width - img.Width) / 2;
						loc_y = bounds.Height - size.Height - img.Height;
						break;
					case ContentAlignment.BottomCenter:
						loc_x = (bounds.Width - img.Width) / 2;
						loc_y = bounds.Height - size.Height - img.Height;
						break;
					case ContentAlignment.BottomRight:
						loc_x = bounds.Width - size.Width + (size.Width - img.Width) / 2;
						loc_y = bounds.Height - size.Height - img.Height;
						break;
				}
			}

			if (shadow != null && shadow.Enabled)
			{
				// Raises the bounds by half the shadow size, which moves the later text as well as
				// the image and shadow positions.
				bounds.Offset(0, -shadow.Size / 2);
				// Padding by the shadow size on every side leaves room for the blur to spread
				// beyond the image edges.
				using (Bitmap bitmap = new Bitmap(
					img.Width + shadow.Size * 2
					, img.Height + shadow.Size * 2
					, PixelFormat.Format32bppArgb))
				{
					using (Graphics gfx = Graphics.FromImage(bitmap))
					{
						gfx.DrawImage(img, shadow.Size, shadow.Size);
					}

					// The in-place form recolors the padded copy to the shadow color while keeping
					// its alpha. Its null return is not needed.
					ColorCodec.RecolorBitmap(bitmap, shadow.Color, false);

					using (Bitmap shadowBitmap = ColorCodec.ConvolveBitmap(bitmap,
								   ColorCodec.GetKernel(shadow.Size)))
					{

						ColorMatrix martix = new ColorMatrix(s_sElementAdjustmentColorMatrixArray);

						using (ImageAttributes attributes = new ImageAttributes())
						{
							martix[3, 3] = shadow.Opacity / 255f;
							attributes.ClearColorMatrix();
							attributes.SetColorMatrix(martix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

							// Subtracting the padding lines the blurred copy up with the image,
							// then the shadow offset is applied.
							g.DrawImage(shadowBitmap, new Rectangle(
								bounds.X + loc_x - shadow.Size + shadow.OffsetX,
								bounds.Y + loc_y - shadow.Size + shadow.OffsetY,
								shadowBitmap.Width, shadowBitmap.Height), 0, 0, shadowBitmap.Width, shadowBitmap.Height, GraphicsUnit.Pixel, attributes);
						}
					}
				}
			}

			// The image is drawn after its shadow so it sits on top.
			g.DrawImage(img, bounds.X + loc_x, bounds.Y + loc_y);
		}

		if (img != null)
		{
			if (!imageOnLeft)
			{
				// Removes the image's width from the text area. Centered text shifts by half the
				// width, left-aligned text moves past the image plus 4 pixels, and right-aligned
				// text stays put.
				bounds.Width -= img.Width;

				switch (format.Alignment)
				{
					case StringAlignment.Center:
						bounds.Offset(img.Width / 2, 0);
						break;
					case StringAlignment.Near:
						bounds.Offset(img.Width + 4, 0);
						bounds.Width -= 4;
						break;
				}
			}
			else
			{
				// For the stacked layout the image's height is removed instead. Text is moved down
				// by the full height for Near, by half for Center, and not at all for Far.
				bounds.Height -= img.Height;

				switch (format.LineAlignment)
				{
					case StringAlignment.Center:
						bounds.Offset(0, img.Height / 2);
						break;
					case StringAlignment.Near:
						bounds.Offset(0, img.Height);
						break;
				}
			}
		}

		using (Brush brush = new SolidBrush(clr))
		{
			// The text gets its own blurred shadow from DrawShadowedString, separate from the
			// image's shadow.
			DrawShadowedString(g, text, font, brush, bounds, shadow, format);
		}
	}
}
