/* Stand-in for the host's support tool, for runs and tests off a real host machine.
   Placed as bin/FTSupportTool beside the folder the program runs in. Like the real tool it
   keeps running for a moment, then writes FTSupportInfo.txt into its current folder; here the
   file names each option the tool was given. FTSUPPORTTOOL_SECONDS, when set, is how long it
   runs (2 seconds otherwise). */
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

int main(int argc, char *argv[])
{
    FILE *info;
    int i;
    const char *seconds = getenv("FTSUPPORTTOOL_SECONDS");

    sleep(seconds != NULL ? atoi(seconds) : 2);
    info = fopen("FTSupportInfo.txt", "w");
    if (info == NULL)
    {
        perror("FTSupportInfo.txt");
        return 1;
    }
    fprintf(info, "Support tool stand-in: FTSupportInfo\r\n");
    for (i = 1; i < argc; i++)
    {
        fprintf(info, "Option: %s\r\n", argv[i]);
    }
    fclose(info);
    return 0;
}
