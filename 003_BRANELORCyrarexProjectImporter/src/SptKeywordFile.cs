using System;
using System.Collections.Generic;
using System.Linq;
using BRANELOR.Cyrarex.Core;
using BRANELOR.Cyrarex.Util;

namespace BRANELOR.Cyrarex.ProjectImporter
{
	/// <summary>
	/// Summary, time postprocessing keyword file
	/// </summary>
public class SptKeywordFile  : KeywordFile
{
#region Private members

	/// <summary>
	/// Syntax for the $SUMMARY POSTPROCESSING section, built once in the static constructor and
	/// passed to MoveKeywordsToCorrectSections.
	/// </summary>
	private static Dictionary<string, KeywordFileSectionSyntax>	_syntax;

	/// <summary>
	/// New *PARA keyword names. The TYPE= number picks the entry, so the order of this array is
	/// significant.
	/// </summary>
	private static string[]	_newParaKeywords;

	#endregion

	#region Class Constructor

	/// <summary>
	/// Runs once per type, before any instance calls Process.
	/// </summary>
	static SptKeywordFile()
	{
		// Set up the syntax for the keywords.
		_newParaKeywords = new string [] { "*PARA MOTION",
											"*PARA ANGLE ELEMENT",
											"*PARA ANGLE AXIS",
											"*PARA REACTION",
											"*PARA FORCE",
											"*PARA FORCE ENVELOPE",
											"*PARA SEABED",
											"*PARA ANGLE TENSION"
		};

		_syntax = GetSyntaxList(new string[] { "$SUMMARY POSTPROCESSING"});
    }

	#endregion

	#region Constructor

    public SptKeywordFile(FileType fileType, Importer importer)
        : base(fileType, importer)
    {
    }

    #endregion

	#region Public methods

	/// <summary>
	/// The order of the steps matters. *AXIS/VECTORS must be rewritten before keywords are moved
	/// into their sections, and *RESTART is added before that move so it is placed as well.
	/// </summary>
	public override void Process()
	{
		// Add the new section for the potential keywords.
		KeywordFileSection	section = new KeywordFileSection("$SUMMARY POSTPROCESSING");
		// The section is added before any conversion so that ProcessRangeKeyword can put the new
		// *ELEMENT SETS keyword into it.
		Sections.Add(section);

		// Process the time keyword.
		ProcessTimeKeyword(section);

		// Process the range keyword.
		ProcessRangeKeyword(section);

		// Process the AXIS/VECTORS keyword.
		// Has to be done before moving the keywords into the correct location.
		ProcessAxisVectorKeywords();

		// Process the *PARA keyword.
		ProcessParaKeywords();

		// Add the *RESTART keyword.
		AddRestart();

		// Move the keywords into the correct location in the file.
		MoveKeywordsToCorrectSections(_syntax);
	}

	#endregion

	#region Private methods

    	/// <summary>
	///
	/// Process the *TIME keyword as multiple are not allowed in Cyrarex 8.
	///
	/// </summary>
	/// <param name="kfs"></param>
	private void ProcessTimeKeyword(KeywordFileSection kfs)
	{
		// START and END values are collected across all *TIME keywords and the first match of each
		// wins. The first *TIME is then rewritten with the pair; the others are left empty, so
		// that RemoveDuplicateKeywords drops them before writing.
		List<Keyword>	keywords = FindKeywords("*TIME");
		System.Text.RegularExpressions.Regex	startRegex   = new System.Text.RegularExpressions.Regex(@"^\s+START\s*=(?<StartTime>.*)$");
		System.Text.RegularExpressions.Regex	endRegex     = new System.Text.RegularExpressions.Regex(@"^\s+END\s*=(?<EndTime>.*)$");

		string	startTime = null;
		string endTime   = null;

		foreach (Keyword kw in keywords)
		{
			// A keyword with only its keyword line holds no START or END to read.
			if (kw == null || kw.LineCount() < 2)
			{
				continue;
			}

			int	line = kw.NextContentLineAfter(0);

			// NextContentLineAfter returns 0 or less when no content line is left.
			while (line > 0)
			{
				string		lineContent = kw.GetLine(line);

				if (startTime == null)
				{
					System.Text.RegularExpressions.Match startMatch = startRegex.Match(lineContent);

					if (startMatch.Success)
					{
						startTime = startMatch.Groups["StartTime"].Value;
					}
				}

				if (endTime == null)
				{
					System.Text.RegularExpressions.Match endMatch = endRegex.Match(lineContent);

					if (endMatch.Success)
					{
						endTime = endMatch.Groups["EndTime"].Value;
					}
				}

				// Stop scanning once both values are found, so that later duplicates cannot
				// override them.
				if (startTime != null && endTime != null)
				{
					break;
				}

				line = kw.NextContentLineAfter(line);
			}

			// Remove all the content in the keyword.
			kw.ClearContent();
		}

		foreach (Keyword kw in keywords.Take(1))
		{
			kw.ClearContent();

			// Construct the new *TIME keyword.
			if (!String.IsNullOrWhiteSpace(startTime) || !String.IsNullOrWhiteSpace(endTime))
			{
				// Content was cleared above, so the keyword line has to be written again.
				kw.Add("*TIME");

				if (!String.IsNullOrWhiteSpace(startTime))
				{
					kw.Add(String.Format(" START={0}", startTime));
				}

				if (!String.IsNullOrWhiteSpace(endTime))
				{
					kw.Add(String.Format(" END={0}", endTime));
				}

				LogManager.Add("Updated *TIME to Version 8 format.");
			}
			else
			{
				// If neither the start nor the end time are explicitly set then remove the keyword as it is optional in Version 8.
				LogManager.Add("Removed *TIME as no start or end was explicitly requested and the keyword is optional in Version 8.");
			}

		}
	}

	/// <summary>
	///
	/// Process the range keyword.
	///
	/// </summary>
	/// <param name="kfs"></param>
	private void ProcessRangeKeyword(KeywordFileSection kfs)
	{
		// Every *RANGES is merged into one *ELEMENT SETS keyword. The originals are then removed
		// from all sections.
		List<Keyword>	keywords = FindKeywords("*RANGES");

		Keyword	output = null;

		System.Text.RegularExpressions.Regex	nameRegex   = new System.Text.RegularExpressions.Regex(@"^\s+NAME\s*=(?<RangeName>.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		System.Text.RegularExpressions.Regex	rangeRegex  = new System.Text.RegularExpressions.Regex(@"^\s+ELEMENTS\s*=(?<Elements>.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		// Captures digit runs, including "a - b" spans. For example "1-5, 8" yields " GEN=1, 5"
		// and then " 8".
		System.Text.RegularExpressions.Regex	splitRegex  = new System.Text.RegularExpressions.Regex(@"(?<setNo>[0-9(\s*\-\s*)]+)(\s+[^-]|,\s*|$)");

		bool				checkOut = false;

		double	XYZ;

		foreach (Keyword kw in keywords)
		{
			// As with *TIME, a null or single-line keyword is skipped.
			if (kw == null || kw.LineCount() < 2)
			{
				continue;
			}

			if (output == null)
			{
				// Add a new section and the keyword.
				output = new Keyword ("*ELEMENT SETS");
				checkOut = true;
			}

			for (int line = 0; line < kw.LineCount(); line++)
			{
				// Get the current line.
				string	lineContent = kw.GetLine(line);

				// A numeric second line in a keyword of more than two lines is taken as an XYZ
				// condition and is not copied across.
				if (line == 1)
				{
					// Check to see if we have a XYZ conditional keyword.
					if (kw.LineCount() > 2 && branelorDoubleParser.TryParse(lineContent, out XYZ))
					{
						// Just drop thru.
						continue;
					}
				}

				System.Text.RegularExpressions.Match nameMatch = nameRegex.Match(lineContent);

				if (nameMatch.Success)
				{
					// Add the label value.
					output.Add(" SET=" + nameMatch.Groups["RangeName"].Value);
				}
				else
				{
					// Check to see if it is a range line.
					System.Text.RegularExpressions.Match rangeMatch = rangeRegex.Match(lineContent);

					if (rangeMatch.Success)
					{
						System.Text.RegularExpressions.Match	matches = splitRegex.Match(rangeMatch.Groups[ "Elements" ].Value);

						while (matches.Success)
						{
							if (matches.Groups["setNo"].Value.Contains("-"))
							{
								// A span "a-b" splits into exactly two parts, giving the start and
								// end of GEN.
								string[] setValues = matches.Groups["setNo"].Value.Split(new char[]{'-'});

								output.Add(String.Format(" GEN={0}, {1}", setValues[0].Trim(), setValues[1].Trim()));
							}
							else
							{
								output.Add(" " + matches.Groups["setNo"].Value.Trim());
							}

							matches = matches.NextMatch();
						}
					}
					else
					{
						// Add the line if it isn't the keyword line.
						if (!lineContent.StartsWith("*RANGES", StringComparison.OrdinalIgnoreCase))
						{
							// Lines that match neither NAME= nor ELEMENTS= are copied as they are.
							output.Add(lineContent);
						}
					}
				}
			}
		}

		// Add the new keyword to the section.
		if (checkOut && output.LineCount() > 1)
		{
			kfs.Add(output);
		}

		// Remove the old keyword from the sections.
		foreach (KeywordFileSection section in Sections)
		{
			keywords.ForEach(rk => section.Remove(rk));
		}

		if (keywords.Count > 0)
		{
			LogManager.Add("Converted *RANGES to Cyrarex Version 8 format");
		}
	}

	private void ProcessAxisVectorKeywords()
	{
		List<Keyword>	keywords = FindKeywords("*AXIS/VECTORS");

		foreach (Keyword kw in keywords)
		{
			// Rename the keyword and remove the original label entry.
			kw.Rename("*AXIS/VECTOR");

			// Entries come as pairs of content lines: a NAME= line followed by its DATA= line.
			int	line1 = kw.NextContentLineAfter(0);
			int	line2 = line1 > 0 ? kw.NextContentLineAfter(line1) : -1;

			while (line1 > 0)
			{
				string	origLine1 = kw.GetLine(line1);

				int	idx1 = origLine1.IndexOf("NAME=");
				int	label;

				// A line holding only an integer is the old label entry. It is removed, and the
				// index steps back so the line that moves into its place is read.
				if (idx1 < 0 && Int32.TryParse(origLine1, out label))
				{
					kw.RemoveLine(line1);
					line2 = --line1;
				}
				else
				{
					string origLine2;
					int idx2;

					if (line2 > 0)
					{
						origLine2 = kw.GetLine(line2);
						idx2 = origLine2.IndexOf("DATA=");
					}
					else	// phantom line two may exist if line2 was nulled and no new calcLine was found (for example, # entries > predicted count)
					{
						origLine2 = "";
						idx2 = -1;
					}

					// If either half of the pair is missing its marker, both lines are kept and
					// commented out instead of being converted.
					if (idx1 == -1 || idx2 == -1)	// unrecognised structure within the keyword - remark them out
					{
						kw.SetLine(line1, "C " + origLine1);
						kw.InsertLine(line1, "C Unrecognised content");
					}
					else
					{
						// idx2 + 5 skips "DATA=". In the same way, idx1 + 5 skips "NAME=".
						string[] words = DataLineParser.UseParserToSplitSimpleList(origLine2.Substring(idx2 + 5), false);

						System.Text.StringBuilder	newLine = new System.Text.StringBuilder(" ");

						// There are less than seven entries I'm assuming it is a vector.
						if (words.Length < 7)
						{
							// Create the correct vector entry.
							kw.SetLine(line1, " VECTOR=" + origLine1.Substring(idx1 + 5));
							for (int i = 0; i < 4 && i < words.Length; i++)
							{
								newLine.Append((i > 0 ? ", " : "") + words[i]);
							}
						}
						else
						{
							kw.SetLine(line1, " AXIS=" + origLine1.Substring(idx1 + 5));
							for (int i = 0; i < 7; i++)
							{
								newLine.Append((i > 0 ? ", " : "") + words[i]);
							}
						}
						kw.SetLine(line2, newLine.ToString());
					}
				}
				line1 = kw.NextContentLineAfter(line2);
				line2 = line1 > 0  ? kw.NextContentLineAfter(line1) : -1;
			}

			// Comment out a keyword that has been left without content.
			if (kw.LineCount() <= 2)
			{
				kw.CommentOut("Keyword is empty");
			}
		}

		// Log the conversion.
		if (keywords.Count > 0)
		{
			LogManager.Add("Converted *AXIS/VECTORS to Cyrarex Version 8 format *AXIS/VECTOR");
		}
	}

	private void ProcessParaKeywords()
	{
		List<Keyword>	keywords = FindKeywords("*PARA");

		System.Text.RegularExpressions.Regex	data2Regex  = new System.Text.RegularExpressions.Regex(@"^\s+DATA2\s*=", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		System.Text.RegularExpressions.Regex	data3Regex  = new System.Text.RegularExpressions.Regex(@"^\s+DATA3\s*=\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		System.Text.RegularExpressions.Regex	typeRegex   = new System.Text.RegularExpressions.Regex(@"^\s+TYPE\s*=(?<TypeNum>.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		System.Text.RegularExpressions.Regex	plotRegex   = new System.Text.RegularExpressions.Regex(@"^(?<plot>\s+PLOT\s*=)\s*(?<yesno>YES|NO)\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		string				data2 = "";

		int					errCnt = 0;

		foreach (Keyword kw in keywords)
		{
			// Without a second line there is no TYPE= and so no target keyword.
			if (kw.LineCount() < 2)
			{
				// Partial *PARA. This cannot be converted as we don't know the type of data expected.
				LogManager.Add("Cannot convert partial *PARA keyword, type unknown. Keyword content follows:", kw);
				kw.CommentOut("Cannot convert partial *PARA keyword, type unknown");
				errCnt++;
				continue;
			}

			string		line1   = kw.GetLine(1);

			System.Text.RegularExpressions.Match typeMatch = typeRegex.Match(line1);

			if (typeMatch.Success)
			{
				int	typeNum;

				bool	ok = Int32.TryParse(typeMatch.Groups[ "TypeNum" ].Value, out typeNum);

				// Only TYPE values 1 to 7 are accepted, which is one fewer than the array length.
				if (ok && typeNum > 0 &&
					typeNum <= _newParaKeywords.Count() - 1)
				{
					switch (typeNum)
					{
					// TYPE=1 maps to *PARA MOTION.
					case 1:
						// Rename the first keyword and remove the old type keyword line.
						kw.Rename(_newParaKeywords[ typeNum - 1 ]);
						break;

					// TYPE=2 becomes *PARA ANGLE ELEMENT when DATA2 is numeric, and *PARA ANGLE
					// AXIS otherwise.
					case 2:
						{
							data2 = "";
							for (int i = 0, len = kw.LineCount(); i < len; ++i)
							{
								string		line = kw.GetLine(i);

								if (data2Regex.IsMatch(line))
								{
									data2 = line.Substring(line.IndexOf("=") + 1);
									break;
								}
							}

							double	angle;

							if (branelorDoubleParser.TryParse(data2, out angle))
							{
								kw.Rename(_newParaKeywords[ typeNum - 1 ]);
							}
							else
							{
								kw.Rename(_newParaKeywords[ typeNum ]);
							}
						}
						break;

					// TYPE=n for n of 3 or more maps to index n. For example, 3 gives *PARA
					// REACTION and 7 gives *PARA ANGLE TENSION.
					default:
						kw.Rename(_newParaKeywords[ typeNum ]);
						break;
					}

					// Line 1 is the old TYPE= line, which the new keyword name now replaces.
					kw.RemoveLine(1);
				}
				else
				{
					// Unrecognised type. Log a warning.
					LogManager.Add("*PARA cannot be converted because of an unrecognised type. Keyword content follows:", kw);
					kw.CommentOut("Unrecognised TYPE= option");
					errCnt++;
				}
			}

			// Remove the DATA3 keyword. This only exists in Version 7 files.
			for (int i = 0; i < kw.LineCount(); i++)
			{
				System.Text.RegularExpressions.Match match = data3Regex.Match(kw.GetLine(i));

				if (match.Success)
				{
					// Only an empty DATA3= is removed. The index steps back because the following
					// lines shift up.
					kw.RemoveLine(i);
					i--;
				}
				else
				{
                    // Ensure any PLOT keywords are capitalised
                    match = plotRegex.Match(kw.GetLine(i));
                    if (match.Success)
                    {
                        kw.SetLine(i, match.Groups["plot"].Value + match.Groups["yesno"].Value.ToUpper());
                    }
				}
			}
		}

		// Log the conversion.
		if (keywords.Count > 0)
		{
			// The summary depends on how many keywords were commented out: all of them, none of
			// them, or some.
			if (errCnt == keywords.Count)
			{
				LogManager.Add("Conversion of *PARA to Cyrarex Version 8 format failed.");
			}
			else if (errCnt == 0)
			{
				LogManager.Add("Converted *PARA to Cyrarex Version 8 format");
			}
			else
			{
				LogManager.Add("Some *PARA keywords failed to convert to Cyrarex Version 8 format. See messages above.");
			}
		}
	}

	#endregion
}
}
