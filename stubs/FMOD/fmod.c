/* Stand-in for FMOD's native library (libfmod), which no registry serves: the two calls that the
   game's FMOD/DEBUG.cs binds. No sound: System_Create hands out a handle, both return FMOD_OK (0). */
static int fmod_system;

int FMOD5_System_Create(void **system) { *system = &fmod_system; return 0; }

int FMOD5_Debug_Initialize(unsigned flags, int mode, void *callback, const char *filename) { return 0; }
