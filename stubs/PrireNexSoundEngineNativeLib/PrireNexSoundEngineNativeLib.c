/*
 * Stand-in for libPrireNexSoundEngineNativeLib, the native OpenSL ES audio engine that 011's
 * OpenSLESRenderer calls (its source and .so are not in the tree). A device library: it lists no
 * audio device, keeps what it is told (sample rate, buffer size, the buffer callback) and never
 * asks for audio, so the back end is offered and stays silent.
 */
typedef void (*BufferCallback)(void);

static unsigned int sSampleRate = 44100;
static unsigned int sBufferSize = 2048;
static BufferCallback sBufferCallback;
static int sDevice = -1;

int GetInfo(void) { return 0; }
void NativeInitialize(unsigned int sampleRate, unsigned int bufferSize) { sSampleRate = sampleRate; sBufferSize = bufferSize; }
void NativeStart(void) { }
void NativeStop(void) { }
void NativeDispose(void) { }
void NativeSetBufferCallback(BufferCallback bufferCallback) { sBufferCallback = bufferCallback; }
void NativeWritebuffer(double *left, double *right) { }
int NativeGetSampleRate(void) { return (int)sSampleRate; }
int NativeGetBufferSize(void) { return (int)sBufferSize; }
int NativeGetOutputChannels(void) { return 2; }
int NativeGetOInputChannels(void) { return 0; }
int NativeGetDevices(void) { return 0; }
int NativeGetDeviceNameLength(int deviceIndex) { return 0; }
void NativeGetDeviceNameString(int deviceIndex, unsigned char *stringArray) { }
int NativeSetDevide(int deviceIndex) { sDevice = deviceIndex; return 0; }
