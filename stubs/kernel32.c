/*
 * Stand-in for the three kernel32 loader functions that MinoMex calls, which Linux does
 * not have: LoadLibrary, GetProcAddress and FreeLibrary on dlopen, dlsym and dlclose.
 */
#include <dlfcn.h>

void *LoadLibrary(const char *file_name)
{
    return dlopen(file_name, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *proc_name)
{
    return dlsym(module, proc_name);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
