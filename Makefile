# Baut alles und startet die Tests oder den Zusi-3-Stand-in unter Mono (siehe README.md).
STUBS := $(CURDIR)/stubs/user32
ZUSI := $(CURDIR)/stubs/Zusi3/bin/Debug/net48
# Mono leitet kernel32.dll in /etc/mono/config auf __Internal um: libkernel32.so wird deshalb vorgeladen.
MONO_ENV := MONO_IOMAP=all LD_LIBRARY_PATH=$(STUBS) LD_PRELOAD=$(STUBS)/libkernel32.so

all: build

$(STUBS)/lib%.so: $(STUBS)/%.c
	gcc -shared -fPIC -O2 -Wall -o $@ $<

build: $(STUBS)/libuser32.so $(STUBS)/libkernel32.so
	dotnet build stubs/Zusi3/Zusi3.csproj
	dotnet build tests/FahrpultTests/FahrpultTests.csproj

test: build
	$(MONO_ENV) MONO_REGISTRY_PATH=$$(mktemp -d) dotnet test --no-build tests/FahrpultTests/FahrpultTests.csproj

start: build
	$(MONO_ENV) MONO_REGISTRY_PATH=$(ZUSI)/registry mono $(ZUSI)/Zusi3.exe $(ARGS)

.PHONY: all build test start
