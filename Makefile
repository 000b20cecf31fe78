# make test: builds the program, its tests and the stand-ins, then runs the tests under Xvfb.
# make run: starts the program with the stand-ins (WINDIR=<folder> points it at other INI files).
STUBS := $(CURDIR)/stubs
WINDIR ?= $(STUBS)/windows
SAMPLE_ADAPTERS := DLAUSB32 NORWIR32 NORTDA32
TESTS := $(CURDIR)/tests/DLATest.Tests/bin/Debug/net48
XUNIT := $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
STAND_INS = LD_PRELOAD=$(STUBS)/bin/kernel32.so WINDIR=$(WINDIR) MONO_PATH=$(1)

.PHONY: build test run

build:
	mkdir -p stubs/bin
	gcc -shared -fPIC -Wall -O2 -o stubs/bin/kernel32.so stubs/kernel32/kernel32.c
	gcc -shared -fPIC -Wall -O2 -o stubs/bin/rp1210.so stubs/adapter/rp1210.c
	for id in $(SAMPLE_ADAPTERS); do cp stubs/bin/rp1210.so stubs/windows/$$id.dll; done
	dotnet build tests/DLATest.Tests

test: build
	$(call STAND_INS,$(TESTS)) xvfb-run -a mono $(XUNIT) $(TESTS)/DLATest.Tests.dll -noshadow

run: build
	$(call STAND_INS,$(CURDIR)/src/DLATest/bin/Debug/net48) mono src/DLATest/bin/Debug/net48/DLATest.exe
