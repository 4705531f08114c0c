using UnityEngine;

public class Calc
{
	private static float opacityTime = 1.5f;											// Number of seconds to transition between opacity values.
	
	public enum Align { TopLeft, TopCenter, TopRight, CenterLeft, CenterCenter, CenterRight, 							// Alignment options.
						BottomLeft, BottomCenter, BottomRight };
						
	public struct GraphAxis { 															// A GraphAxis is used to keep track of a particular dimension for a graph.
		public float min;
		public float max;
		public int numLabels;
		public float increment;
	}
	
	private static readonly int[] standardFontSizes = { 8, 9, 10, 11, 12, 13, 14, 15, 16, 18, 20, 22, 24, 26, 28, 30, 32, 34, 36, 38, 40, 42, 44, 46, 50, 54, 60, 64, 68, 72 };
	
	public static Rect RectToGUI(Rect screenRect)										// Convert a iPhone style rect to a Unity style rect.
	{
		screenRect.y = Screen.height - screenRect.y - screenRect.height;
		return screenRect;
	}
	
	public static Rect GUIToRect(Rect screenRect)										// Calculate the actual Rect from Unity's strange GUI rects.
	{
		screenRect.y = Screen.height - screenRect.y - screenRect.height;
		return screenRect;
	}
	
	public static Rect ShrinkRect(Rect screenRect, float amount)						// Make a rect slightly smaller, still keeping it centered.
	{
		screenRect.y += amount;
		screenRect.height -= 2 * amount;
		screenRect.x += amount;
		screenRect.width -= 2 * amount;
		return screenRect;
	}
	
	public static Rect ShrinkRectToFitBelow(Rect moveThisRect, Rect referenceRect)		// Make a rect size so that it conforms to the reference rect, useful for confining the rect size to below a certain other rect.
	{
		moveThisRect.height = referenceRect.y - moveThisRect.y;
		return moveThisRect;
	}
	
	public static float TargetOpacity(float currentOpacity, float targetOpacity)		// Calculate an opacity value that will transition between one opacity value and another.
	{
		float factor = Time.deltaTime / opacityTime;
		if(Mathf.Abs(currentOpacity - targetOpacity) < factor)							// If the current value is very close to the target,
		{																				// don't bother transitioning anymore.
			return targetOpacity;
		}
		
		if(currentOpacity < targetOpacity)												// If current value is too low, add to it.
		{
			currentOpacity += factor;
		}
		else if(currentOpacity > targetOpacity)											// If it's too high, subtract from it.
		{
			currentOpacity -= factor;
		}
		return currentOpacity;
	}
	
	public static Rect SizeRectInRect(Rect referenceRect, float percentWidth, 			// Create a rect that takes up a certain percentage height/width of a reference rect and is positioned within it.
								float percentHeight, Align theAlign, Vector2 alignMargin, float ratio = 0f, bool guiRect = true)			
	{																					// Can specify a ratio that forces the new rectangle to conform to a certain height:width ratio.
		float myWidth = referenceRect.width * percentWidth;
		float myHeight = referenceRect.height * percentHeight;
		
		float currentRatio = myWidth / myHeight;
		if(ratio > 0)
		{
			if(currentRatio > ratio)
			{
				myWidth = myHeight * ratio;
			}
			else
			{
				myHeight = myWidth / ratio;
			}
		}
		
		return AlignRectInRect(new Rect(0,0,myWidth,myHeight), referenceRect, 
								theAlign, alignMargin, guiRect);
	}
	
	public static Rect AlignRectInRect(Rect moveThisRect, Rect referenceRect, 			// Align one rect within the other with specified alignment options for width and height.
								Align theAlign, Vector2 alignMargin, bool guiRect = true)									// Can specify an incoming reference rect that is in GUI coordinates.
	{
		if(guiRect)																		// Incoming reference rect in GUI coordinates.
		{
			referenceRect = GUIToRect(referenceRect);
		}
		
		switch(theAlign)
		{
			case Align.TopLeft :														// Vertical align options.
			case Align.TopCenter :
			case Align.TopRight :
				moveThisRect.y = referenceRect.y + referenceRect.height - moveThisRect.height - alignMargin.y;
				break;
			case Align.CenterLeft :
			case Align.CenterCenter :
			case Align.CenterRight :
				moveThisRect.y = referenceRect.y + ((referenceRect.height - moveThisRect.height)/2) + alignMargin.y;
				break;
			default :
				moveThisRect.y = referenceRect.y + alignMargin.y;
				break;
		}
		switch(theAlign)
		{
			case Align.TopLeft :														// Horizontal align options.
			case Align.CenterLeft :
			case Align.BottomLeft :
				moveThisRect.x = referenceRect.x + alignMargin.x;
				break;
			case Align.TopCenter :
			case Align.CenterCenter :
			case Align.BottomCenter :
				moveThisRect.x = referenceRect.x + ((referenceRect.width - moveThisRect.width)/2) + alignMargin.x;
				break;
			default :
				moveThisRect.x = referenceRect.x + referenceRect.width - moveThisRect.width - alignMargin.x;
				break;
		}
		
		if(guiRect)
		{
			moveThisRect = RectToGUI(moveThisRect);
		}
		return moveThisRect;
	}
	
	public static Rect GUIPlaceBelow(Rect moveThisGUIRect, Rect referenceGUIRect, 		// Place one GUI rect right below the other.
						float textMargin)			
	{
		moveThisGUIRect.y = referenceGUIRect.y + referenceGUIRect.height + textMargin;
		return moveThisGUIRect;
	}
	
	public static string GetTimeLabel(int seconds)										// Format string time starting at seconds to look pretty (5s, 1:05, 1:15:17)
	{
		int secs = seconds%60;
		int mins = (seconds%3600)/60;
		int hours = seconds/3600;
		
		string timeLabel = string.Empty;
		if(hours > 0)
		{
			timeLabel = string.Format("{0:00}:{1:00}:{2:00}", hours, mins, secs);
		}
		else if(mins > 0)
		{
			timeLabel = string.Format("{0:00}:{1:00}", mins, secs);
		}
		else
		{
			timeLabel = string.Format("{0}s", secs);
		}
		
		return timeLabel;
	}
	
	public static string GetAudioTimeLabel(int seconds)									// Format string time for audio playing into mins:secs style strings.
	{
		int secs = seconds%60;
		int mins = seconds/60;														// We consider this audio to only be mins.

		string timeLabel = string.Format("{0:00}:{1:00}", mins, secs);
		
		return timeLabel;
	}
	
	public static string GetPrecisionString(int precision)								// Get a String to specify the decimal precision to display.
	{
		string precisionString = ":0";
		if(precision <= 0)
		{
			return precisionString;
		}
		
		precisionString += ".";
		for(int i = 0; i < precision; i++)
		{
			precisionString += "0";
		}
		return precisionString;
	}
	
	public static Rect PictureStandardWidth(Rect pictureRect, Texture picture)			// Adjust a GUI rect so that it fits a picture nicely while keeping a standard picture width:height ratio.
	{
		pictureRect.width = pictureRect.height * ((float)picture.width / (float)picture.height);
		return pictureRect;
	}
	
	public static Rect PictureStandardHeight(Rect pictureRect, Texture picture)			// Adjust a GUI rect so that it fits a picture nicely while keeping a standard picture height:width ratio.
	{		
		pictureRect.height = pictureRect.width / ((float)picture.width / (float)picture.height);
		return pictureRect;
	}
	
	public static float RoundTenths(float theNum)										// Round a float to the tenths place.
	{
		return (int)(theNum * 10 + 0.5f) / 10f;
	}
	
	public static float RoundHundredths(float theNum)									// Round a float to the hundredths place.
	{
		return (int)(theNum * 100 + 0.5f) / 100f;
	}

	public static float RoundTenthsToHalf(float theNum)									// Round a float to the nearest tenths digit (0.0, 0.5, 1.0, 1.5, 2.0, etc.)
	{
		float decimalNum = theNum - Mathf.Floor(theNum);
		if(decimalNum < 0.25)															// 0.0 up until 0.25
		{
			decimalNum = 0;
		}
		else if(decimalNum < 0.75)														// 0.25 up until 0.75
		{
			decimalNum = 0.5f;
		}
		else																			// 0.75 up until 1.0
		{
			decimalNum = 1;
		}
		
		decimalNum = Mathf.Floor(theNum) + decimalNum;
		return decimalNum;
	}
	
	public static float RoundToPoint5(float newValue)
	{
		newValue = Mathf.Floor(2 * newValue + 0.5f);
		newValue /= 2;
		return newValue;
	}
	
	public static bool MouseInRect(Rect inRect)											// If a rect encompasses the mouse when calculated for the current rect system.
	{
        Vector2 mousePos = Input.mousePosition;             
        mousePos.y = Screen.height - mousePos.y;
        if(mousePos.x > inRect.x && mousePos.x < inRect.x + inRect.width
			&& mousePos.y > inRect.y && mousePos.y < inRect.y + inRect.height)
		{
			return true;
		}
		return false;
	}
	
	public static bool RectsIntersectStrict(Rect first, Rect second)					// If two rects intersect once rect perimeters are included in the check.
	{
		return !(second.x > first.x + first.width || second.x + second.width < first.x ||
		        second.y > first.y + first.height || second.y + second.height < first.y);
	}
	
	public static bool RectsIntersect(Rect first, Rect second)							// If two rects intersect once rect perimeters are excluded in the check.
	{
		return !(second.x >= first.x + first.width || second.x + second.width <= first.x ||
		    	 second.y >= first.y + first.height || second.y + second.height <= first.y);
	}
	
	public static Vector2 CalcSize(string text, GUIStyle style, 
									float forWidth, out int lineCount)					// Calculate the size of text in a certain style. Out params calculate the number of lines that the text takes up. Un-tested when primary anchor and font anchor aren't the same!
	{
		Vector2 size = new Vector2(0, 0);
		lineCount = 0;
		if(style.wordWrap)																// If we need to calculate word wrap line-break it out
		{
			style.wordWrap = false;														// This will skip unity calculating the wordwrap.
			
			RectOffset padding = new RectOffset();										// Save padding.
			padding.left = style.padding.left;
			padding.right = style.padding.right;
			padding.top = style.padding.top;
			padding.bottom = style.padding.bottom;
			style.padding = new RectOffset();
			
			int origin = 0;
			int shrinker = text.Length;
			Vector2 tempSize = new Vector2(float.MaxValue,0);							// Below, if the size is ever calculated to be longer than the full text, we view it as a failure and try again.
			while(shrinker > 0)															// Keep decreasing shrinker until the size fits on one line.
			{
				string tempText = text.Substring(origin, shrinker);
				
				tempSize = style.CalcSize(new GUIContent(tempText));					// Try to fit.
				
				if(tempSize.x > forWidth)												// If it was too long for one line, adjust.
				{
					shrinker--;
					for(; shrinker > 0; shrinker--)
					{
						if(text[origin + shrinker - 1] == ' ')							// We have to go backwards until we find a spot we can break off at (white space).
						{
							break;
						}
					}
				}
				else
				{
					size.y += tempSize.y;												// If it fits, then increase the overall height.
					lineCount++;
					if(tempSize.x > size.x)
					{
						size.x = tempSize.x;											// If the width is the maximum width line (the most characters on one line, then we have the best length this way),
					}
					
					origin += shrinker;													// And reset the shinker for the next line.
					shrinker = text.Length - origin;
				}
			}
			
			style.wordWrap = true;														// Unity shouldn't even bother wrapping the text from here, since we've done a lot of work to make sure it fits perfectly.
			style.padding = padding;													// Reset all the stuff.
		}
		else
		{
			size.y = style.CalcHeight(new GUIContent(text),forWidth);
			size.x = forWidth;
		}		
		
		return size;
	}
	
	public static Vector2 CalcSize(GUIStyle style, GUIContent guiContent,				// Resize text within a certain style to fit within a rect. Out parmas calculate ACTUAL font size used if relative sizing was required.
									Vector2 sizeToFit, int originalFontSize,
									out int actualFontSize)
	{
		Vector2 size = style.CalcSize(guiContent);
		actualFontSize = originalFontSize;

		if(size.x > sizeToFit.x || (size.y > sizeToFit.y && sizeToFit.y > 0)) 									// We have to calculate whether the styling we need to fit is bigger than the size we have to fit in.
		{
			// Starting off, attempt to resize the text to a good width if the font is perfect, or change the font size otherwise to cram it in somewhere.
			GUIContent justText = new GUIContent(guiContent.text);

			// Fit to width.
			if(size.x > sizeToFit.x && style.wordWrap)											// Word wrapping allows us to resize the width with less repercussions!
			{
				size.x = sizeToFit.x;
				size.y = style.CalcHeight(justText, size.x);
			}
			
			// We need to fit nicely into the width AND height supplied.
			if(size.x > sizeToFit.x || (size.y > sizeToFit.y && sizeToFit.y > 0))								// Only resize the text if it still doesn't fit!
			{
				// Determine whether our font should be stretching.
				float imageRatio = guiContent.image != null ? ((float)guiContent.image.width / (float)guiContent.image.height) : 0;
				if(imageRatio > 0) // If we have an image, it must always stretch nicely, don't touch this value!
				{
					style.stretchWidth = true;
					style.stretchHeight = true;
				}
				else 
				{
					style.stretchWidth = false;
					style.stretchHeight = false;
				}
				
				// Now time to determine the font size that will actually fit.
				// Let's first calculate where in the standard font sizes our font lies.
				int currentIndex = System.Array.BinarySearch(standardFontSizes, originalFontSize);
				if(currentIndex < 0) 
				{
					currentIndex = ~currentIndex; // BinarySearch uses the two's complement of the index for not found, this gets us a regular index.
					if(currentIndex >= standardFontSizes.Length) 
					{
						currentIndex = standardFontSizes.Length;
					}
				}
				currentIndex--; // Move down once to start going through font sizes.
				
				// Let's run through our operations of trying to get the font size so that it takes up the entire space.
				for(; currentIndex >= 0; currentIndex--)
				{
					style.font = (Font)Resources.Load("Fonts/DIN " + standardFontSizes[currentIndex]);

					// Calculate the new size.
					size = style.CalcSize(justText);
					if(size.x > sizeToFit.x && style.wordWrap)
					{
						size.x = sizeToFit.x;
						size.y = style.CalcHeight(justText, size.x);
					}

					if(imageRatio > 0)													// If we have an image, modify the width because when the image stretches it will widen the text.
					{
						size.x += imageRatio * size.y;
					}
					
					if(size.x <= sizeToFit.x && (size.y <= sizeToFit.y || sizeToFit.y <= 0))							// Once we've hit a font that isn't too large, we're done.
					{
						break;
					}
				}
				
				actualFontSize = standardFontSizes[currentIndex < 0 ? 0 : currentIndex];
			}
		}
		return size;
	}
	
	public static Vector2 CalcSize(GUIStyle style, string text,							// Overloaded function for CalcSize that takes a string instead of a GUIContent.
									Vector2 sizeToFit, int originalFontSize,
									out int actualFontSize)
	{
		return CalcSize(style, new GUIContent(text), sizeToFit, originalFontSize, out actualFontSize);
	}
	
	public static void RoundRectParameters(ref Rect rect)								// Round the four values of a rect to ints so the GUI doesn't get finicky about that stuff.
	{
		rect.x = Mathf.Round(rect.x);
		rect.y = Mathf.Round(rect.y);
		rect.width = Mathf.Round(rect.width);
		rect.height = Mathf.Round(rect.height);
	}
	
	public static GraphAxis GetGraphAxisParams(float realMin, float realMax,			// Calculate axis information given real maximum/minimum and how many lines to fit in between.
		int numLabelsDesired, float lockToIncrement = 0f)											// lockToIncrement will enforce a label every lockToIncrement, and will resize axis to match. Set to 0 to turn off.
	{
		GraphAxis axis;
		axis = new GraphAxis();
		
		float realSlotSize = realMax - realMin;											// How much our axis needs (in real terms) to be.
		if(!Mathf.Approximately(realSlotSize, 0) && numLabelsDesired > 1)				// An axis where the only value is the same on high and low won't need to be changed.
		{
			int numSlotsDesired = numLabelsDesired - 1;
			float realIncrement = realSlotSize / numSlotsDesired;
			
			// 2.25 / 4 = 0.5625: We want every 0.6. What we are looking for is an axis increment that is "nice". 
			// There is a magnitude (1 aka units, 10, 100) and a multiple (1x, 2x)  that matters.
			
		    int exponent = Mathf.FloorToInt(Mathf.Log10(realIncrement)) ; 				// What power of 10 is our increment closest to. 0.Xx10^(-1), Xx10^0 (units), Xx10^1 (10x), etc
		    float significand = Mathf.Ceil(realIncrement / Mathf.Pow(10, exponent));		// What multiple of 10 it is closest it. 1x10^0, 2x10^0, 3x10^0 (units). Scales the significand up either way.
		    
			bool roundDown = false;														// Sometimes a 2.5x multiple is more fitting than 5x. Only used for increments of 10 and above.
			if(exponent > 0)
			{
				roundDown = true;		
			}
		    
			if(significand <= 1)  
			{
		    	significand = 1;  
		    }
		    else if (significand <= 2)  
			{  
		        significand = 2;  
		    }
		    else if(roundDown && significand <= 2.5f)
		   	{
		   		significand = 2.5f;
		   	}
		   	else if(significand <= 5)
		   	{
		   		significand = 5;
		   	}  
		   	else 
			{  
		        significand = 10; 
		    }
		    
		    realIncrement = significand * Mathf.Pow(10, exponent);						// Now re-calculate the increment from our desired way of seeing this.
		    
		    // Output our values in the graph.
		    // Min and max have to be multiples of the real increment.
		    // Let's start out by modifying the given min and max so that it always shows from base zero.
            axis.min = Mathf.FloorToInt(realMin/realIncrement) * realIncrement;			// Round min down to nearest increment multiple. The reason I initialize this first is so I can add to it based on what the max is.
		    axis.max = Mathf.CeilToInt(realMax/realIncrement) * realIncrement;			// Round max up to nearest increment multiple.
		    axis.increment = realIncrement;												// Store this so we know how far apart each axis point is.
		    
			if(lockToIncrement != 0)													// 0 = no lock, any other increment will throw the axes out of whack to match this increment.
			{
				if(axis.min%lockToIncrement != 0)  										// Min isn't a multiple of the lockToIncrement
				{  
		    		int lockMulti = Mathf.FloorToInt(axis.min / lockToIncrement); 		// There's some multiple increment of the lockToIncrement that can be used here to find how close we are to that. 
		            axis.min = lockMulti  * lockToIncrement;  							// Here, we lock it definitively to a multiple of lockToIncrement simply rounding down the number to the nearest multiple easily.
				}  
				
				if(axis.max%lockToIncrement != 0)  										// Max isn't a multiple of the lockToIncrement
				{  
		    		int lockMulti = Mathf.CeilToInt(axis.max / lockToIncrement);  		// Find our multiple if we are going our during rounding up. 
		            axis.max = lockMulti  * lockToIncrement;  							// Here, we lock it definitively to a multiple of the lockToIncrement simply moving the max up to the nearest multiple easily.
				}   
				axis.increment = lockToIncrement;
		    }
		    
		    // Now we will start over from our new min and move up in increments from there until it adds up to one of our labels.
		    numSlotsDesired = Mathf.CeilToInt((axis.max - axis.min)/axis.increment); 	// Calculate how many slots the multiples we managed gave us.
			axis.numLabels = (numSlotsDesired + 1); 									// Tell our axis what it will need in number of labels
		}
		
		return axis;
	}
	
	public static int CheckLineIntersectsWithRect(Vector2 firstPoint, Vector2 secondPoint, 		// Range from firstPoint to secondPoint may be infinite (line will loop forever as it crosses)
													Rect rect, out Vector2 firstIntersectionPoint, 		// Check if either a line or segment intersects with a rect. Checks for up to two points (left/right assuming y-axis is vertical), note that returns 0 if the line is too small
													out Vector2 secondIntersectionPoint)		// into the rect to be classified as having intersection.
	{
		int pointsIntersected = 0;
		Vector2 intersectVector = new Vector2(float.MinValue, float.MinValue);
		firstIntersectionPoint = intersectVector;
		secondIntersectionPoint = firstIntersectionPoint;
		
		if(!Mathf.Approximately(firstPoint.x, secondPoint.x))													// If one line's x is the same, there is no slope to begin with.
		{
			float slope = (firstPoint.y - secondPoint.y)/(firstPoint.x - secondPoint.x);						// y = mx + b: m is the slope.
			float yIntercept = firstPoint.y - slope * firstPoint.x;												// b is the y-intercept.
			
			// Now we have our line. Check four intersections based on the slope.
			Vector2 mIntersectVector = firstIntersectionPoint;
			
			// Left Boundary
			mIntersectVector.x = rect.x;
			mIntersectVector.y = slope * mIntersectVector.x + yIntercept;
			if(mIntersectVector.y <= rect.y + rect.height && mIntersectVector.y >= rect.y)						// Must be completely inside the bounds to return true.
			{
				pointsIntersected ++;																			// We've intersected with one point.
				firstIntersectionPoint = mIntersectVector;														// At the end of the function, we will tell the user what two points we've intersected with.
			}
			
			// Right Boundary
			mIntersectVector.x = rect.x + rect.width;
			mIntersectVector.y = slope * mIntersectVector.x + yIntercept;
			if(mIntersectVector.y <= rect.y + rect.height && mIntersectVector.y >= rect.y)						// Must be completely inside the bounds to return true.
			{
				if(pointsIntersected > 0)																		// If we've intersected with a first point, add to second point.
				{
					secondIntersectionPoint = mIntersectVector;
				}
				else 																							// Otherwise, add to first point.			
				{
					firstIntersectionPoint = mIntersectVector;
				}
				pointsIntersected ++;	
			}
				
			// If we haven't already found intersection on the left and right sides...
			if(pointsIntersected < 2)																			// Can at most intersect with two points though, so do less computation.
			{
				// Top Boundary
				mIntersectVector.y = rect.y;
				mIntersectVector.x = (mIntersectVector.y - yIntercept) / slope;
				if(mIntersectVector.x <= rect.x + rect.width && mIntersectVector.x >= rect.x)					// Must be completely inside the bounds to return true.
				{
					if(pointsIntersected > 0)																	// If we've intersected with a first point, add to second point.
					{
						secondIntersectionPoint = mIntersectVector;
					}
					else 																						// Otherwise, add to first point.			
					{
						firstIntersectionPoint = mIntersectVector;
					}
					pointsIntersected ++;	
				}
			}
			
			if(pointsIntersected < 2)
			{
				// Bottom Boundary
				mIntersectVector.y = rect.y + rect.height;
				mIntersectVector.x = (mIntersectVector.y - yIntercept) / slope;
				if(mIntersectVector.x <= rect.x + rect.width && mIntersectVector.x >= rect.x)					// Must be completely inside the bounds to return true.
				{
					if(pointsIntersected > 0)																	// If we've intersected with a first point, add to second point.
					{
						secondIntersectionPoint = mIntersectVector;
					}
					else 																						// Otherwise, add to first point.			
					{
						firstIntersectionPoint = mIntersectVector;
					}
					pointsIntersected ++;	
				}
			}
		}
		else if(firstPoint.x >= rect.x && firstPoint.x <= rect.x + rect.width)									// This logic is like the one above, but since the line is vertical, we use a slightly different detection method.
		{
			// Check the range from firstPoint to secondPoint to see if it intersects with the top or bottom side of the rect.
			float lowY = firstPoint.y;
			float highY = secondPoint.y;
			if(lowY > highY)										// Check min and max.
			{
				highY = firstPoint.y;
				lowY= secondPoint.y;
			}

			if(rect.y >= lowY && rect.y <= highY)					// If the line intersects the lower y boundary...
			{
				firstIntersectionPoint = firstPoint;
				firstIntersectionPoint.y = rect.y;
				pointsIntersected ++;
			}
			if(rect.y + rect.height >= lowY && rect.y + rect.height <= highY)		// If the line intersects the upper y boundary...
			{
				if(pointsIntersected > 0)											// Make sure to add to the first slot if the previous check didn't find anything.
				{
					secondIntersectionPoint = firstPoint;
					secondIntersectionPoint.y = rect.y + rect.height;
				}
				else
				{
					firstIntersectionPoint = firstPoint;
					firstIntersectionPoint.y = rect.y + rect.height;
				}
				pointsIntersected ++;
			}
		}
		
		return pointsIntersected;
	}
	
	public static int CheckSegmentIntersectsWithRect(Vector2 firstPoint, Vector2 secondPoint,			// Same as above but with two distinct endpoints to the line, a segment.
													Rect rect, out Vector2 firstIntersectionPoint,
													out Vector2 secondIntersectionPoint)
	{
		int pointsIntersected = CheckLineIntersectsWithRect(firstPoint, secondPoint, rect, 				// Get the intersection points with the given line (covers rect boundaries).
															out firstIntersectionPoint, out secondIntersectionPoint); 
		
		if(pointsIntersected > 0)													// If there was any intersection
		{
			Vector2 nullPoint = new Vector2(float.MinValue, float.MinValue);
		
			float smallerX = firstPoint.x;
			float biggerX = secondPoint.x;
			if(smallerX > biggerX)													// By our ordering here, smallerX will always be to the left, or on the same x-axis as the firstPoint.
			{																		// biggerX will always be on the right, but may be the same as firstPoint. Two equal x's means vertical line.
				biggerX = firstPoint.x;
				smallerX = secondPoint.x;
			}
																					// We've intersected somewhere with the line, but maybe not with the segment.
			if(pointsIntersected > 1)												// If we intersected with two points in the rect...
			{
				if(secondIntersectionPoint.x < smallerX || secondIntersectionPoint.x > biggerX)		// If the second intersection point is on the outside of segment bounds...
				{
					secondIntersectionPoint = nullPoint;							// The segment doesn't reach this point.
					pointsIntersected --;
				}
			}
			
			if(firstIntersectionPoint.x < smallerX || firstIntersectionPoint.x > biggerX)				// If the first intersection point is on the outside of segment bounds...
			{
				firstIntersectionPoint = secondIntersectionPoint;					// We conform the first point with the second one (they may both now be null).
				pointsIntersected --;
			}
		}
		
		return pointsIntersected;
	}
	
	public static void GetParallelSegment(ref Vector3 first, ref Vector3 second, 			// Two segments are passed in as params, they are turned into the same line, but moved ninetydegrees on the y-axis by the distance param.
															float distance)
	{
		Vector3 forward = second - first;										// Normal vector running along the desired line.
		Vector3 normal = Vector3.zero;
		Vector3.OrthoNormalize(ref forward, ref normal);
		
		normal *= distance;
		first = first + normal;
		second = second + normal;
	}
	
	public static void CalcThickSegment(ref Vector3 pointFrom, out Vector3 pointFrom2,	// Segment of a graph plot displayed as a thick GUISegment.
															ref Vector3 pointTo, out Vector3 pointTo2,
															float thickness)
	{
		Vector3 forward = pointTo - pointFrom;								// Normal vector running along the desired line.
        Vector3 normal = Vector3.zero;
        Vector3.OrthoNormalize(ref forward, ref normal);
        normal *= thickness/2;
		
		pointFrom2 = pointFrom + normal;
		pointFrom = pointFrom - normal;
		
		pointTo2 = pointTo + normal;
        pointTo = pointTo - normal;
	}
}
