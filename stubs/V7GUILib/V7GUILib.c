/*
 * Stand-in for the native V7GUILib library, whose GenerateKeywordFiles the importer calls through
 * GUIFileGenerator to turn a Version 7 GUI file into its keyword file. The real library and the
 * GUI file format can't be had, so this writes only the keyword file: the GUI file's path with the
 * definitive keyword extension of the GUI extension (as GUIKeywordRelationships.xml gives them,
 * copied into the table below, as this code can't read the embedded XML), holding the GUI file's
 * lines as they are. It returns 1, the number of paths written, or 0 when the GUI file can't be
 * read or its keyword file written. Built by the importer's project into libV7GUILib.so.
 */
#include <stdio.h>
#include <string.h>
#include <strings.h>

static const char *extensions[][2] = { { ".gui", ".key" } };

int GenerateKeywordFiles(const char *FileName, char *OutFile1, int LenOutFile1, char *OutFile2, int LenOutFile2,
	char *OutFile3, int LenOutFile3)
{
	const char *dot = strrchr(FileName, '.');
	const char *keyExt = NULL;
	size_t i, stemLength;
	FILE *in, *out;
	char buffer[4096];

	if (dot == NULL || strpbrk(dot, "/\\") != NULL)
		return 0;
	for (i = 0; i < sizeof(extensions) / sizeof(extensions[0]); i++)
		if (strcasecmp(dot, extensions[i][0]) == 0)
			keyExt = extensions[i][1];
	stemLength = (size_t)(dot - FileName);
	if (keyExt == NULL || stemLength + strlen(keyExt) + 1 > (size_t)LenOutFile1)
		return 0;
	memcpy(OutFile1, FileName, stemLength);
	strcpy(OutFile1 + stemLength, keyExt);

	in = fopen(FileName, "rb");
	if (in == NULL)
		return 0;
	out = fopen(OutFile1, "wb");
	if (out == NULL)
	{
		fclose(in);
		return 0;
	}
	while ((i = fread(buffer, 1, sizeof(buffer), in)) > 0)
		fwrite(buffer, 1, i, out);
	fclose(in);
	fclose(out);
	return 1;
}
