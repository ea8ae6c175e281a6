/* Stand-in for the two kernel32 functions CommonHelper.NativeMethodAssembly imports: loading a native library
   and finding a function in it, over dlopen and dlsym. */
#include <dlfcn.h>

void *LoadLibrary(const char *path) { return dlopen(path, RTLD_NOW); }

void *GetProcAddress(void *module, const char *name) { return module ? dlsym(module, name) : 0; }
