# make test: builds the library, the stand-ins, the example and the tests, and runs the tests under mono.
# make run ARGS="<recognizer> [seconds] [Setting=Value ...]": starts the example.
STUBS := $(CURDIR)/stubs/bin
NUGET := $(shell dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')
MONO := xvfb-run -a env LD_PRELOAD=$(STUBS)/libptyioctl.so LD_LIBRARY_PATH=$(STUBS) mono --debug
TESTS := tests/bin/Debug/net48
EXAMPLE := example/bin/Debug/net48

native:
	mkdir -p $(STUBS)
	for lib in ptyioctl user32 kernel32; do gcc -shared -fPIC -O2 -o $(STUBS)/lib$$lib.so stubs/$$lib.c -ldl || exit 1; done
	gcc -shared -fPIC -O2 -o $(STUBS)/OCReg.dll stubs/ocrengine.c -ltesseract -lleptonica

build: native
	dotnet build tests/Tests.csproj
	dotnet build example/Example.csproj
	for dir in $(TESTS) $(EXAMPLE); do mkdir -p $$dir/Lib && cp $(STUBS)/OCReg.dll $$dir/Lib/ && cp stubs/RecognizeMoney.dll.config $$dir/ || exit 1; done

test: build
	$(MONO) $(NUGET)/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe $(TESTS)/Tests.dll

run: build
	$(MONO) $(EXAMPLE)/Example.exe $(ARGS)

.PHONY: native build test run
