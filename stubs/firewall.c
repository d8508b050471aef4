/*
 * Stand-in for the firewall helper DLL that MinoMex loads, and for the firewall behind it.
 * The exceptions are kept as lines "name<TAB>proc" in firewall.txt in the current folder.
 * Both functions return 0 on success, non-zero when that file cannot be read or written.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define FIREWALL_FILE "firewall.txt"

int WindowsFirewallApplicationOpen(const char *name, const char *proc, int type)
{
    FILE *file = fopen(FIREWALL_FILE, "a");
    if (!file)
        return 1;
    int failed = fprintf(file, "%s\t%s\n", name, proc) < 0;
    return fclose(file) != 0 || failed;
}

/* Removes every line whose first field is name. */
int WindowsFirewallApplicationClose(const char *name)
{
    FILE *file = fopen(FIREWALL_FILE, "r");
    if (!file)
        return 1;
    char *kept = NULL, *line = NULL;
    size_t kept_size = 0, line_size = 0, name_length = strlen(name);
    FILE *rest = open_memstream(&kept, &kept_size);
    while (getline(&line, &line_size, file) != -1)
        if (strncmp(line, name, name_length) != 0 || line[name_length] != '\t')
            fputs(line, rest);
    fclose(rest);
    fclose(file);
    free(line);
    file = fopen(FIREWALL_FILE, "w");
    int failed = !file || fwrite(kept, 1, kept_size, file) != kept_size;
    if (file && fclose(file) != 0)
        failed = 1;
    free(kept);
    return failed;
}
