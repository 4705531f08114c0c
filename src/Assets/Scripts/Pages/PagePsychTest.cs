/*
 * Runs a twelve-question stress self-assessment, plus age and gender fields, inside a scrolling
 * immediate-mode GUI view. InitPage builds the questions and answer arrays and either loads a
 * stored result or asks the server for one, which PassUpdate picks up later. LayoutPage turns
 * those arrays into row rectangles, and PassOnGUIPage draws them every pass, autoscrolling to
 * whichever field gains focus. NavNext validates the answers, highlights the first bad row, and on
 * success scores letters A–D as 4–1 and splits them into SOM and COG totals. It then sends the
 * result and stores it in TestData. Once a result exists, the page switches to review mode and
 * shows the answers as read-only labels.
 */
using System;
using UnityEngine;

public class PagePsychTest : PageBase 
{
	private RollButton submitButton;
	private Vector2 scrollPosition = new Vector2(0, 0);
	private Rect scrollRect;
	private Rect scrollContentRect;

	/// <summary>
	/// Fractions of mainTextRect taken by the scroll view, centred in it.
	/// </summary>
	private float scrollPercentMainX = 0.9f;
	private float scrollPercentMainY = 0.75f;
	
	private float testLineWidth;
	/// <summary>
	/// Vertical gap added below every row, so each row steps by rowHeight plus this value.
	/// </summary>
	private float lineSpacing = 4.0f;
	private float currentY;


	private Rect[] testTextRects;
	/// <summary>
	/// One entry per question, then age at ageIndex and gender at sexIndex; every entry starts as
	/// an empty string, never null.
	/// </summary>
	private string[] testTextInputs;
	private GUIStyle testTextStyle = new GUIStyle();
	private float textInputWidth;
	private Rect[] textInputRects;
	private GUIStyle testTextInputStyle = new GUIStyle();
	private bool inputHasFocus;

	private string[] testQuestions;
	private int numQuestions;

	private string ageText = "My age:";
	private int ageIndex;
	private string genderText = "Gender:";
	private int sexIndex;
	private string commentText;
	private Rect commentRect;

	private GUIStyle errorTextStyle = new GUIStyle();
	/// <summary>
	/// Index into the input arrays of the row shown in red, or -1 when no row is in error.
	/// </summary>
	private int errorLine;
	private bool review;
	private string title;
	private float titleY;
	/// <summary>
	/// Focused field index from the previous GUI pass, so autoscroll and error focus react only
	/// when focus changes.
	/// </summary>
	private int lastFocusedTextfieldIndex = -1;
	private bool setFocusOnErrorLine;

    public override void InitPage(GraphLayoutImpl graphLayout, PageNav.InitBy initBy)
    {
		// Hides all graph elements so only the questionnaire is shown.
		graphLayout.ShowAllElements (false);

		testTextStyle.font = Resources.Load("Fonts/DIN 14") as Font;
		testTextStyle.normal.textColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		testTextStyle.clipping = TextClipping.Overflow;
		testTextStyle.alignment = TextAnchor.MiddleLeft;
		testTextStyle.wordWrap = true;

		errorTextStyle.font = Resources.Load("Fonts/DIN 14") as Font;
		errorTextStyle.normal.textColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);
		errorTextStyle.clipping = TextClipping.Overflow;
		errorTextStyle.alignment = TextAnchor.MiddleLeft;
		errorTextStyle.wordWrap = true;

		// Ages and genders follow the questions, so with 12 questions they sit at indices 12 and
		// 13 and the arrays hold 14 entries.
		numQuestions = 12;
		ageIndex = numQuestions;
		sexIndex = numQuestions + 1;
		testQuestions = new string[numQuestions];
		textInputRects = new Rect[numQuestions + 2];
		testTextRects = new Rect[numQuestions + 2];
		testTextInputs = new string[numQuestions + 2];
		for (int i = 0; i < numQuestions + 2; i++)
		{
			testTextInputs[i] = string.Empty;
		}
		
		testQuestions[0] = "1. I tend to focus on the negative aspects of the situation, or believe I will fail.";
		testQuestions[1] = "2. I notice my heart beat getting faster.";
		testQuestions[2] = "3. I feel like I have little control over what is happening.";
		testQuestions[3] = "4. My muscles become tense or shaky.";
		testQuestions[4] = "5. I find I worry before a stressful event about how well I will do and/or after the event is over, I replay the situation.";
		testQuestions[5] = "6. I notice I am perspiring.";
		testQuestions[6] = "7. I become upset, distracted or confused by multiple activities or ideas demanding my attention at the same time.";
		testQuestions[7] = "8. I feel knots in my stomach or become nauseous.";
		testQuestions[8] = "9. Emotions prevent me from concentrating on an immediate task.";
		testQuestions[9] = "10. I notice my hands and/or feet become cold.";
		testQuestions[10] = "11. I try to avoid thinking about the situation I am in.";
		testQuestions[11] = "12. I notice my breathing changes.";
		commentText = "(M for male, F for female)";

        // A locally stored result switches the page to review mode; otherwise the server is asked
        // for the test list, and PassUpdate handles the reply.
        if (!TryFillResults())
        {
            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
		        // Makes Server request to see if we have already taken this test.
		        SVClient.instance.SVRequestTestList(ActiveUser.instance.GetName(), "Stress and Performance: Self-Assessment");
            }
        }
    }

    public override void LayoutPage()
    {
		this.textBoxTextStyle.font = Resources.Load ("Fonts/DIN 22") as Font;

        this.titleText = "Stress and performance: self-assessment";
        this.textBoxText = "Sharpen your awareness of how you respond to stress, perform, and manage your attention by taking the " + ProjectSettings.Instance.ProductName + " Self-Assessment (questionnaire to the right).\n\nUse the scale below to describe how you feel or respond when you are anxious or pressured.\n\nScale:\n\nA. Almost always\nB. Often\nC. Sometimes\nD. Almost never";
        // The prompt depends on review, so it is only current if LayoutPage runs again after
        // review changes.
        this.mainText = (!this.review ? "Click next to submit" : "Click next to continue");

		// GUIStyle is a reference type, so the settings below are applied to the skin's own
		// textField style, not to a copy.
		testTextInputStyle = GUI.skin.textField;
		testTextInputStyle.font = Resources.Load("Fonts/DIN 16") as Font;
		testTextInputStyle.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		testTextInputStyle.clipping = TextClipping.Overflow;
		testTextInputStyle.alignment = TextAnchor.MiddleLeft;

		errorLine = -1;
		currentY = titleRect.y + titleRect.height + lineSpacing;
		const float textInputSize = 25;
		const float rowHeight = 30;
		scrollRect = Calc.SizeRectInRect(this.mainTextRect, scrollPercentMainX, scrollPercentMainY, Calc.Align.CenterCenter, new Vector2(0.0f, 0.0f), 0, true);
		Vector2 textSize = testTextStyle.CalcSize(new GUIContent(testQuestions[MaxLine()]));

		testLineWidth = scrollRect.width - 20;
		// Limits the measuring width to the line minus the 25 px answer box and a 10 px margin, so
		// long questions are measured wrapped.
		testTextStyle.fixedWidth = testLineWidth - textInputSize - 10;
		// Each of the 14 rows takes 30 + 4 = 34 px, so the scroll content is 14 × 34 = 476 px
		// tall.
		currentY = ((float)numQuestions + 2.0f) * (rowHeight + lineSpacing);
		scrollContentRect = new Rect(0.0f, 0.0f, testLineWidth, currentY);
		float myY = 0;
		for (int i = 0; i < numQuestions; i++)
		{
			// Question i sits at 34·i, so question 11 is at y = 374. Its answer box is at x = 0
			// and its label starts 4 px after the box.
			myY = (rowHeight + lineSpacing) * (float)i;
			textInputRects[i] = new Rect(scrollContentRect.x, myY, textInputSize, rowHeight);
			textSize = testTextStyle.CalcSize(new GUIContent(testQuestions[i]));
			testTextRects[i] = new Rect(textInputSize + 4, myY, textSize.x, rowHeight);
		}
		// After the loop myY is 374 + 34 = 408 for the age row; the gender row follows at 442.
		myY += rowHeight + lineSpacing;
		// Resets the width limit so the short age and gender labels are measured at their natural
		// width.
		testTextStyle.fixedWidth = 0;

		textSize = testTextStyle.CalcSize(new GUIContent(ageText));
		testTextRects[ageIndex] = new Rect(scrollContentRect.x, myY, textSize.x, rowHeight);
		// For age and gender the label comes first and the input box starts 4 px after the label,
		// the reverse of the question rows.
		textInputRects[ageIndex] = new Rect(textSize.x + 4, myY, textInputSize, rowHeight);
		myY += rowHeight + lineSpacing;

		textSize = testTextStyle.CalcSize(new GUIContent(genderText));
		testTextRects[sexIndex] = new Rect(scrollContentRect.x, myY, textSize.x, rowHeight);
		textInputRects[sexIndex] = new Rect(textSize.x + 4, myY, textInputSize, rowHeight);

		// Restricts the comment to the width left after the gender label, the input box and 18 px
		// of gaps, so it wraps within the line.
		testTextStyle.fixedWidth = testLineWidth - (textInputSize + textSize.x + 8 + 10);
		Vector2 commSize = testTextStyle.CalcSize(new GUIContent(commentText));
		float commentX = textSize.x + textInputSize + 8;
		commentRect = new Rect(commentX, myY, commSize.x, rowHeight);
		testTextStyle.fixedWidth = 0;
    }

    public override void PassOnGUIPage()
    {
		// The scroll position is moved by hand for wheel events before BeginScrollView uses it.
		if (Event.current.type == EventType.ScrollWheel)
		{
			scrollPosition.y += Event.current.delta.y;
		}
		scrollPosition = GUI.BeginScrollView(scrollRect, scrollPosition, scrollContentRect);  
		for (int i = 0; i < numQuestions; i++)
		{
			if (!review)
			{
				// Naming each field "input" plus its array index lets the focus code below recover
				// the index from the focused control name.
				GUI.SetNextControlName("input" + i.ToString());
                // Answer fields accept at most one character and age fields at most three; in
                // review mode labels replace the fields.
                testTextInputs[i] = GUI.TextField(textInputRects[i], testTextInputs[i], 1, testTextInputStyle);
			}
			else
			{
				GUI.Label(textInputRects[i], testTextInputs[i], testTextInputStyle);
			}
			if (i != errorLine)
			{
				GUI.Label(testTextRects[i], testQuestions[i], testTextStyle);
			}
			else
			{
				GUI.Label(testTextRects[i], testQuestions[i], errorTextStyle);
			}
		}

		if (ageIndex != errorLine)
		{
			GUI.Label(testTextRects[ageIndex], ageText, testTextStyle);
		}
		else
		{
			GUI.Label(testTextRects[ageIndex], ageText, errorTextStyle);
		}
		if (!review)
		{
			GUI.SetNextControlName("input" + ageIndex.ToString());
			testTextInputs[ageIndex] = GUI.TextField(textInputRects[ageIndex], testTextInputs[ageIndex],3, testTextInputStyle);
		}
		else
		{
			GUI.Label(textInputRects[ageIndex], testTextInputs[ageIndex], testTextInputStyle);
		}

		// The gender label is never drawn red; a gender error turns the M/F hint beside it red
		// instead.
		GUI.Label(testTextRects[sexIndex], genderText, testTextStyle);
		if (!review)
		{
			GUI.SetNextControlName("input" + sexIndex.ToString());
			testTextInputs[sexIndex] = GUI.TextField(textInputRects[sexIndex], testTextInputs[sexIndex], 1, testTextInputStyle);
		}
		else
		{
			GUI.Label(textInputRects[sexIndex], testTextInputs[sexIndex], testTextInputStyle);
		}
		
		if (sexIndex != errorLine)
		{
			GUI.Label(commentRect, commentText, testTextStyle);
		}
		else
		{
			GUI.Label(commentRect, commentText, errorTextStyle);
		}
		
		string controlName= GUI.GetNameOfFocusedControl();
		int currentTextFieldIndex = -1;
		if ((controlName != string.Empty) && (controlName.StartsWith("input")))
		{
			// Strips the five-character "input" prefix, leaving the index digits, such as "12" for
			// the age field.
			string numString = controlName.Substring(5, controlName.Length- 5);
			if (numString !=string.Empty)
			{
				if (int.TryParse(numString, out currentTextFieldIndex))
				{
					if (lastFocusedTextfieldIndex != currentTextFieldIndex)
					{
						// Autoscroll runs only when focus has moved to a different field and that
						// field is not fully inside the visible band.
						bool isInCurrentView = (textInputRects[currentTextFieldIndex].y >= scrollPosition.y) && (textInputRects[currentTextFieldIndex].y + textInputRects[currentTextFieldIndex].height <= scrollPosition.y + scrollRect.height);
						if (!isInCurrentView)
						{
							float newPos = textInputRects[currentTextFieldIndex].y;
							if (textInputRects[currentTextFieldIndex].y + textInputRects[currentTextFieldIndex].height > scrollPosition.y + scrollRect.height)
							{
								// A field below the view is aligned to the bottom edge. For
								// example, with a 300 px view at scroll 0, the field at y = 374
								// and height 30 gives 404 − 300 = 104. A field above the view is
								// aligned to the top edge.
								newPos = textInputRects[currentTextFieldIndex].y + textInputRects[currentTextFieldIndex].height - scrollRect.height;
							}
							scrollPosition.y = newPos;
						}
					}
				}
			}
		}
		
		if (setFocusOnErrorLine)
		{
			if ((lastFocusedTextfieldIndex < 0) || (lastFocusedTextfieldIndex == currentTextFieldIndex)) // don't want to override focus on the match, if this isn't the first time through this section
			{
				setFocusOnErrorLine = false;
				if (errorLine >= 0)
				{
					// Moves focus to the flagged row's field, which also triggers the autoscroll
					// above on a later pass.
					GUI.FocusControl("input" + errorLine.ToString());
				}
			}
		}
		// In review mode no named fields exist, so this stays -1.
		lastFocusedTextfieldIndex = currentTextFieldIndex;
		GUI.EndScrollView();
    }
	
	/// <summary>
	/// Returns the index of the longest question by character count; on ties the earlier question
	/// is kept.
	/// </summary>
	private int MaxLine()
	{
		int ret = 0;
		int max = testQuestions[0].Length;
		for (int i = 1; i < numQuestions; i++){
			if (testQuestions[i].Length > max){
				max = testQuestions[i].Length;
				ret = i;
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Returns true after flagging an invalid row. It returns false in review mode, when the test
	/// is already completed, when there is no connected server, and after a successful submit.
	/// </summary>
	public override bool NavNext()
	{
		if (review || ActiveUser.instance.IsPsychTestCompleted())
		{
			return false;
		}

		if (SVClient.instance == null || !SVClient.instance.IsConnected())
		{
			return false;
		}

		errorLine = -1;

		for (int i = 0; i < numQuestions; i++)
		{
			// Checks run in row order and stop at the first invalid answer. Each answer must be
			// exactly one letter A–D in either case.
			if (testTextInputs[i].Length != 1)
			{
				errorLine = i;
				MakeSureErrorLineIsVisible();
				return true;
			}
			char answer = testTextInputs[i][0];
			if ((answer < 'A') || (answer > 'D'))
			{
				if ((answer < 'a') || (answer > 'd'))
				{
					errorLine = i;
					MakeSureErrorLineIsVisible();
					return true;
				}
			}
		}

		int userAge = -1;
		try
		{
			// An empty or non-numeric age makes Convert.ToInt32 throw, which is reported on the
			// age row. A leading minus passes parsing and is caught by the check below; zero is
			// accepted.
			userAge = Convert.ToInt32(testTextInputs[ageIndex]);
		}
		catch (Exception)
		{
			errorLine = ageIndex;
			MakeSureErrorLineIsVisible();
			return true;
		}


		if (userAge < 0)
		{
			errorLine = ageIndex;
			MakeSureErrorLineIsVisible();
			return true;
		}

		// Gender must be a single M or F in either case; it is stored upper-cased further down.
		if ((testTextInputs[sexIndex].Length != 1) ||
		    ((testTextInputs[sexIndex][0] != 'F') && (testTextInputs[sexIndex][0] != 'M') && (testTextInputs[sexIndex][0] != 'f') &&
		     (testTextInputs[sexIndex][0] != 'm')))
		{
			errorLine = sexIndex;
			MakeSureErrorLineIsVisible();
			return true;
		}


		if (errorLine >= 0)
		{
			return true;
		}
		TestData.Questionnaire newTest;
		newTest = new TestData.Questionnaire();
		newTest.Init();
		newTest.testName = "Stress and Performance: Self-Assessment";
		if ((SVClient.instance != null) && SVClient.instance.IsConnected())
		{
			newTest.userName = SVClient.instance.GetLastUser();
		}
		else
		{
			// if no server, default
		}
		newTest.userAge = userAge;
		newTest.userSex = testTextInputs[sexIndex][0];
		if (newTest.userSex == 'm')
		{
			newTest.userSex = 'M';
		}
		else if (newTest.userSex == 'f')
		{
			newTest.userSex = 'F';
		}
		
		// The local-time string becomes the test's finishTime, which PassUpdate later sends back
		// to identify the test.
		newTest.finishTime = System.DateTime.Now.ToString();
		for (int i = 0; i < numQuestions; i++)
		{
			// Validation above guarantees one of these eight letters, so every question adds
			// exactly one entry and data[i] lines up with i.
			switch (testTextInputs[i][0])
			{
			case 'A':
			case 'a':
				newTest.data.Add(4);
				break;
			case 'B':
			case 'b':
				newTest.data.Add(3);
				break;
			case 'C':
			case 'c':
				newTest.data.Add(2);
				break;
			case 'D':
			case 'd':
				newTest.data.Add(1);
				break;
			}
			// Odd indices are the even-numbered questions (2, 4, …, 12), the bodily symptoms; the
			// rest sum into COG. With all answers A, each total is 6 × 4 = 24.
			if (i%2 == 1) // Somatic questions.
			{
				newTest.SOM += (int) newTest.data[i];
			}
			else
			{
				newTest.COG += (int) newTest.data[i];
			}
		}
		if ((SVClient.instance != null) && SVClient.instance.IsConnected())
		{
			SVClient.instance.SVSendTestResults(newTest);
		}
		ActiveUser.instance.SetSex(newTest.userSex);
		ActiveUser.instance.SetAge(newTest.userAge);
		
		// The new result becomes the current test and is appended to the list that TryFillResults
		// checks.
		TestData.psychTest = newTest;
		TestData.psychTests.Add(newTest);
		SVClient.instance.SVAwardBonus("Stress Questionnaire", 100);
		return false;
	}

	/// <summary>
	/// Switches to review mode when any stored result exists, and maps each score back to its
	/// letter (1→D … 4→A) in the input arrays. It returns review, so it stays true once set.
	/// </summary>
	protected bool TryFillResults()
	{
		if (TestData.psychTests.Count > 0)
		{
            review = true;
			for (int i = 0; i < TestData.psychTest.data.Count; i++)
			{
				switch ((int)TestData.psychTest.data[i])
				{
				case 1:
					testTextInputs[i] = "D";
					break;
				case 2:
					testTextInputs[i] = "C";
					break;
				case 3:
					testTextInputs[i] = "B";
					break;
				case 4:
					testTextInputs[i] = "A";
					break;
				}
			}
			testTextInputs[ageIndex] = TestData.psychTest.userAge.ToString();
			testTextInputs[sexIndex] = TestData.psychTest.userSex.ToString();
		}
		return review;
	}
	
	public override void PassUpdate()
	{
		if (SVClient.instance != null && SVClient.instance.IsConnected())
		{
			// When the server's test list arrives and a local result exists, the latest stored
			// test is requested by user, test name and finishTime.
			if (SVClient.instance.IsTestListReturned())
			{
				if (TestData.psychTests.Count > 0)
				{
					TestData.Questionnaire test = (TestData.Questionnaire)TestData.psychTests[TestData.psychTests.Count - 1];
					SVClient.instance.SVRequestTest(test.userName, test.testName, test.finishTime, true);
				}
			}
			if (SVClient.instance.IsTestReturned())
			{
				TryFillResults();
				// Refilled results turn on review mode, so the layout must be rebuilt to change
				// the prompt text.
				guiNeedsLayout = true;
			}
		}
	}

	/// <summary>
	/// Scrolls so the flagged row's field sits at the top of the view, limited by the maximum
	/// scroll. It also sets the flag that PassOnGUIPage uses to move focus there.
	/// </summary>
	private void MakeSureErrorLineIsVisible()
	{
		if (errorLine >= 0)
		{
			setFocusOnErrorLine = true;
			float maxScroll = scrollContentRect.height - scrollRect.height;
			if (maxScroll < 0)
			{
				maxScroll = 0;
			}
			// For example, 476 px of content in a 300 px view gives a maximum of 176, so an age
			// error at y = 408 scrolls to 176.
			scrollPosition.y = Mathf.Min(textInputRects[errorLine].y, scrollContentRect.y + maxScroll);
		}
	}
}
