# Builds the native Fenrir stand-in and every project; `make test` also runs the tests under Mono.
XUNIT = $(shell dotnet nuget locals global-packages --list | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
FENRIR = stubs/fenrir/libthorlabs_teldevia_fenrir_sdk.so

build:
	gcc -shared -fPIC -O2 -Wall -o $(FENRIR) stubs/fenrir/fenrir_stub.c -ltiff
	dotnet build TELDEVIA.slnx

test: build
	MONO_IOMAP=all xvfb-run -a mono $(XUNIT) tests/bin/Debug/net48/TELDEVIA.Tests.dll -noshadow $(XUNIT_ARGS)

.PHONY: build test
