/*
 * Stand-in for msiexec.exe, the Windows Installer command line, which these Linux machines lack.
 * The build (stubs/msi/msi.targets) compiles it with msi.c into the programs' output folder as
 * MSIEXEC.EXE. It takes the one form the programs use,
 *     MSIEXEC.EXE /I <product code> MSIPATCHREMOVE=<patch code>[;<patch code>...] [/qb | /qn]
 * and removes the patches from the stand-in's record through MsiRemovePatches (see msi.c); its
 * exit code is that call's result (cut to 8 bits by the system).
 */
#include <stdio.h>
#include <strings.h>

unsigned int MsiRemovePatches(const char *patchList, const char *productCode, int uninstallType,
                              const char *propertyList);

int main(int argc, char **argv)
{
    const char *product = NULL, *patches = NULL;
    for (int i = 1; i < argc; i++) {
        if (strcasecmp(argv[i], "/i") == 0 && i + 1 < argc)
            product = argv[++i];
        else if (strncasecmp(argv[i], "MSIPATCHREMOVE=", 15) == 0)
            patches = argv[i] + 15;
    }
    if (!product || !patches) {
        fprintf(stderr, "msiexec stand-in: only /I <product> MSIPATCHREMOVE=<patches> is known\n");
        return 1639; /* ERROR_INVALID_COMMAND_LINE */
    }
    return (int)MsiRemovePatches(patches, product, 0, NULL);
}
